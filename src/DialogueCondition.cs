/// <summary>
/// Completes when the dialogue id passed in equals Id exactly.
/// </summary>
public class DialogueCondition : QuestCondition
{
    public readonly string Id;

    public bool CheckCondition(string id)
    {
        return id == Id;
    }
}
