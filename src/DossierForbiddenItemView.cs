/*
 * Shows one piece of forbidden evidence from a dossier as an icon with a tooltip, a selection
 * highlight and an unread badge, and lets it be dragged out of the dossier. The two-argument Init
 * records a report view, and when one is set, OnSelect forwards the selection there instead of
 * showing the tooltip. The base class handles the drag ghost; this class decides only what happens
 * on the drop.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class DossierForbiddenItemView : DraggableDossierView<DossierItem>, IDeselectHandler
{

  public ToolTip m_Tooltip;
  public Image m_SelectImage;
  public Badge m_Badge;

  private BaseRaportView m_Parent;
  private Toggle m_Toggle;
  /// <summary>
  /// Seconds of unscaled time left before Update hides the badge: starting at 1, the badge is
  /// hidden about a second after Init, even while the time scale is zero.
  /// </summary>
  private float m_Time = 1;

  public void Init(DossierItem item)
  {
    this.item = item;
    // An action takes precedence: its bubble icon is used whenever item.Action is set, otherwise
    // the item's own icon.
    m_Image.sprite = item.Action ? item.Action.GetBubbleIcon() : item.Item.icon;
    m_Tooltip.text = LC.T(item.Action ? item.Action.Name : item.Item.Name, false);
    m_Toggle = GetComponent<Toggle>();

    if (m_SelectImage != null)
    {
      m_SelectImage.sprite = m_Image.sprite;
      m_SelectImage.gameObject.SetActive(false);
    }

    if (m_Toggle != null)
    {
      m_Toggle.isOn = false;
    }

    if (m_Badge != null)
    {
      m_Badge.controller = item.badge;
    }
  }

  private void Update()
  {
    if (m_Badge != null && m_Time < 0)
    {
      m_Badge.controller.Hide();
    }

    m_Time -= Time.unscaledDeltaTime;
  }

  public void Init(DossierItem item, BaseRaportView view)
  {
    m_Parent = view;
    Init(item);
  }

  public void OnSelect()
  {
    if (m_Parent) 
    {
      m_Parent.SelectItem(item, m_Toggle.isOn);
    }
    else
    {
      m_Tooltip.Show();

      if (m_SelectImage != null)
      {
        m_SelectImage.gameObject.SetActive(true);
      }
    }
  }

  public void OnDeselect(BaseEventData data)
  {
    m_Tooltip.Hide();

    if (m_SelectImage != null)
    {
      m_SelectImage.gameObject.SetActive(false);
    }
  }

  protected override void OnBeginDrag(PointerEventData eventData)
  {
  }

  protected override void OnDrag(PointerEventData eventData)
  {
  }

  // Dropped on a report or blackmail window, the evidence leaves the dossier.
  protected override void OnEndDrag(PointerEventData eventData)
  {
    GameObject target = eventData.pointerCurrentRaycast.gameObject;
    DropHandler<DossierItem> window = target ? target.GetComponentInParent<DropHandler<DossierItem>>() : null;
    if (window != null && window.Drop(item))
      GetComponentInParent<DossierView>().RemoveItem(item);
  }

  /// <summary>
  /// Dragging is allowed only while this view sits under a DossierView, which OnEndDrag also needs
  /// in order to remove the item.
  /// </summary>
  protected override bool CanDrag()
  {
    return GetComponentInParent<DossierView>() != null;
  }
}
