/*
 * Shows one collected interest of an NPC as an icon with a tooltip, a selection highlight and an
 * unread badge. The overload taking a CharacteristicView makes OnSelect forward the toggle state
 * there instead of showing the tooltip. Each frame, Update greys the icon and shows the stamp once
 * the interest is used in a characteristic, and it hides the badge after about a second. On a
 * gamepad, OnClick drops the interest straight onto an open characteristics window.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public sealed class DossierInterestView : MonoBehaviour, IDeselectHandler, IPulseImage
{

  public ToolTip m_Tooltip;
  public GameObject Stamp;
  public Image m_Image;
  public Image m_SelectImage;
  public Badge m_Badge;

  public DossierInterest m_Interest { get; private set; }

  private bool m_Interactable;
  private CharacteristicView m_CharacteristicView;
  private Toggle m_Toggle;
  private float m_Time = 1f;

  MonoBehaviour IPulseImage.GetObject()
  {
    return this;
  }

  Image IPulseImage.GetImage()
  {
    return m_Image;
  }

  public void Init(DossierInterest interest, bool disableInteract = false)
  {
    m_Interest = interest;
    m_Image.sprite = interest.item ? interest.item.icon : interest.action.GetBubbleIcon();
    m_Tooltip.text = interest.interest.Desription;

    m_Toggle = GetComponent<Toggle>();
    if (m_Toggle != null)
    {
      m_Toggle.isOn = false;
    }

    if (m_SelectImage != null)
    {
      m_SelectImage.sprite = m_Image.sprite;
      m_SelectImage.gameObject.SetActive(false);
    }

    if (m_Badge != null)
    {
      m_Badge.controller = m_Interest.badge;
    }

    // Runs Update once so that an already used interest appears greyed and stamped at once rather
    // than on the next frame.
    Update();
    m_Interactable = !disableInteract;
    if (disableInteract)
    {
      gameObject.SetActive(false);
      GetComponent<GamepadSelectable>().enabled = false;
      GetComponent<Button>().enabled = false;
      gameObject.SetActive(true);
    }
  }
  public void Init(DossierInterest interest, CharacteristicView view)
  {
    m_CharacteristicView = view;
    Init(interest);
  }
  private void Update()
  {
    if (m_Interest.usedInCharacteristic)
    {
      Color color = Color.gray;
      // Gray with its alpha scaled to 60 percent marks the icon as used.
      color.a *= .6f;
      m_Image.color = color;
      Stamp.SetActive(true);

      if (m_Toggle != null)
      {
        m_Toggle.interactable = false;
      }
    }

    if (m_Badge != null && m_Time < 0)
    {
      m_Badge.controller.Hide();
    }

    m_Time -= Time.unscaledDeltaTime;
  }

  public void OnSelect()
  {
    if (m_CharacteristicView)
    {
      m_CharacteristicView.SelectInterest(m_Interest, m_Toggle.isOn);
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

  public void OnClick()
  {
    if (!InputService.IsGamepad())
      return;

    var tags = new[] { "Characteristics" };
    // Takes the first open window tagged Characteristics; if none is open, the click does nothing.
    var window = BehaviourSingleton<CloseableWindowsStack>.instance.GetAllWindows().FirstOrDefault(w => tags.Any(t => w.CompareTag(t)));

    if (window != null) {
      var handle = window.GetComponent<DropHandler<DossierInterest>>();
      handle.Drop(m_Interest);
    }  
  }
}
