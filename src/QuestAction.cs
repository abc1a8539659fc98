/// <summary>
/// Base for quest steps; each subclass does its work in Run.
/// </summary>
public abstract class QuestAction
{
	public abstract void Run ();
}
