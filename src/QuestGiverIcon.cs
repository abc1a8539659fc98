/*
 * The flag shown over an NPC who gives a quest (IconsLayer.QuestGiverIcon). Quest.ShowQuestGiverFlag
 * hands it the giver and the screen-edge pointer that IconsLayer keeps for the giver's anchor.
 */
using UnityEngine;

public class QuestGiverIcon : MonoBehaviour
{
    private Npc m_Giver;
    private GameObject m_Pointer;

    public void Init(Npc giver, GameObject pointer)
    {
        m_Giver = giver;
        m_Pointer = pointer;
    }
}
