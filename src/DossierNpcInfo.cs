/*
 * Shows an NPC's photo in the dossier index, routes clicks to the book's apartment index and, on
 * enable, binds the badge to the unread state of that NPC's dossier. The move-out handler hides
 * the badge only when the event names this entry's NPC.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class DossierNpcInfo : MonoBehaviour
{
  public Image m_Photo;
  public Badge m_Badge;

  public Npc Npc { get; private set; }

  public void Start()
  {
    Npc.OnNpcMoveOut += HideBadge;
  }

  public void Init(Npc npc)
  {
    m_Photo.sprite = npc.Data.Photo;
    Npc = npc;
  }

  void OnDestroy()
  {
    Npc.OnNpcMoveOut -= HideBadge;
  }

  void OnEnable()
  {
    if (m_Badge != null && BehaviourSingleton<Dossier>.instance != null && Npc != null)
    {
      m_Badge.controller = BehaviourSingleton<Dossier>.instance.GetDossier(Npc).unread;
    }
  }

  public void OnClick()
  {
    GetComponentInParent<Book>().OnClickApartmentIndex(Npc);
  }

  private void HideBadge(Npc npc)
  {
    if (Npc != null && Npc == npc && m_Badge != null && m_Badge.controller != null)
    {
      m_Badge.controller.Hide();
    }
  }
}
