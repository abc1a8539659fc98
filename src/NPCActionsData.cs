public class NPCActionsData : BalanceObject
{
    //actions
    public NPCAction[] UsualActions;

    //Array of paired actions (one for each side)
    public NPCSocialAction[] SocialActions;
}
