/*
 * Lets an NPC act as a dealer: while it exists it listens for dialogue commands, and the
 * show_dealer_inventory command opens the shop window for this NPC.
 */
using UnityEngine;
using Yarn.Unity.Example;

public class Dealer : MonoBehaviour
{
    private Npc m_Npc;

    public float GodMoodEffect = 50f;
    public float BadMoodEffect = 50f;

    private void Start()
    {
        // Unsubscribed in OnDestroy so the static event does not keep calling a destroyed dealer.
        ExampleDialogueUI.CommandEvent += OnMessageEventHandler;
        m_Npc = GetComponent<Npc>();
    }

    private void OnDestroy()
    {
        ExampleDialogueUI.CommandEvent -= OnMessageEventHandler;
    }

    private void OnMessageEventHandler(string command, string[] args)
    {
        if (command == "show_dealer_inventory")
        {
            BehaviourSingleton<SceneGui>.instance.ShowNpcShopWindow(m_Npc);
        }
    }
}
