/*
 * Keeps screen-space UI elements following world Transforms on this canvas. AddIcon and AddPointer
 * register entries under fresh IconUid keys. Each UpdateIcons call projects every anchor through
 * CameraObj. It places active icons over their anchors, shows pointers clamped to the screen
 * border only while their anchor is off screen, and positions a single NPC name label. The Remove,
 * Clear and Hide methods drop entries and destroy their objects. A static instance is set in Awake
 * and cleared in OnDestroy.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class IconsLayer : MonoBehaviour
{
	public BubbleController Bubbles;
	public RectTransform QuestGiverIcon;
	public Image Pointer;
	public RectTransform Center;
	public RectOffset BorderOffset;

	public GameObject NpcName;

	public static IconsLayer instance;

	private Canvas m_Canvas;
	private CanvasScaler m_Scaler;

	/// <summary>
	/// Only gates new AddIcon and AddPointer calls; entries already added keep updating.
	/// </summary>
	public bool Enable = true;
	private Dictionary<IconUid, Data> m_Icons = new Dictionary<IconUid, Data>();
	private Dictionary<IconUid, Data> m_Pointers = new Dictionary<IconUid, Data>();

	private GameObject m_NpcName;
	private Data m_NpcNameData;

	// Camera to use to calc screen positions of icon's anchors (usually Camera.main)
	private Camera CameraObj;

	//---------------------------------------------------------------
	public class IconUid
	{
		/// <summary>
		/// Has Uid 0 while counted ids start at 1. Invalid is never stored, so removing by it does
		/// nothing. Keys compare by reference, since the class overrides no equality.
		/// </summary>
		public static IconUid Invalid = new IconUid(0);
		static int lastUid = 0;
		int Uid;

		public IconUid()
		{
			Uid = ++lastUid;
		}

		IconUid(int uid)
		{
			Uid = uid;
		}
	}
	//---------------------------------------------------------------
	void Awake()
	{
		instance = this;
	}
	//---------------------------------------------------------------
	void Start()
	{
		m_Canvas = GetComponent<Canvas>();

		// CameraObj is set only here, so SetIconPos skips positioning for icons added before
		// Start.
		if(CameraObj == null)
			CameraObj = Camera.main;
		m_Scaler = GetComponent<CanvasScaler>();
	}
	//---------------------------------------------------------------------
	public BubbleController CreateBubbles()
	{		
		return Instantiate<BubbleController>(Bubbles).GetComponent<BubbleController>();
	}
	//---------------------------------------------------------------
	void OnDestroy()
	{
		instance = null;
		m_Icons.Clear();
		m_Pointers.Clear();
	}
	//---------------------------------------------------------------
	public void UpdateIcons()
	{
		foreach(var icon in m_Icons)
		{       
			if(icon.Value.Transform.gameObject.activeSelf)
				SetIconPos(icon.Value);
		}


		// Pointers
		foreach(var ptr in m_Pointers)
		{
			Vector3 scrPos = CameraObj.WorldToScreenPoint(ptr.Value.Anchor.position);
			// A point behind the camera projects mirrored. Negating it makes x and y negative,
			// e.g. (300, 200) becomes (-300, -200), so the clamp below pushes it toward the left
			// and bottom borders.
			if(scrPos.z < 0)
				scrPos = -scrPos;
			
			// next anchor outside screen
			if(!m_Canvas.pixelRect.Contains(scrPos))
			{
				// Clamping keeps the pointer inside the border: with width 1920 and a right offset
				// of 50, x 2500 becomes 1870. Dividing by a scaler scale of 2 then gives 935
				// canvas units.
				float x = Mathf.Clamp(scrPos.x, (float)BorderOffset.left, (float)(m_Canvas.pixelRect.width - BorderOffset.right));
				float y = Mathf.Clamp(scrPos.y, (float)BorderOffset.bottom, (float)(m_Canvas.pixelRect.height - BorderOffset.top));
			
				ptr.Value.Transform.anchoredPosition = new Vector2(x / m_Scaler.transform.localScale.x, y / m_Scaler.transform.localScale.y);
				
				// Rotates the arrow child toward the anchor's screen point; a delta of (0, 100)
				// gives 90 degrees.
				Vector3 delta = scrPos - ptr.Value.Transform.position;
				ptr.Value.Transform.GetChild(0).rotation =  Quaternion.Euler(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);

				ptr.Value.Transform.gameObject.SetActive(true);
			}
			else
			{
				ptr.Value.Transform.gameObject.SetActive(false);
			}
		}


		// Unity's bool check is false once HideNpcName destroys the label, so the stale
		// m_NpcNameData is not used.
		if(m_NpcName)
		{
			Vector3 scrPos = CameraObj.WorldToScreenPoint(m_NpcNameData.Anchor.position + m_NpcNameData.Delta);
			m_NpcNameData.Transform.position = new Vector3(scrPos.x, scrPos.y, 0);
			m_NpcNameData.Transform.localScale = new Vector3(1.2f, 1.2f, 1);
		}
	}
	//---------------------------------------------------------------
	public IconUid AddIcon(RectTransform _icon)
	{
		// Defaults the anchor to the icon's current parent, read before AddIcon reparents the icon
		// to this layer.
		return AddIcon(_icon, _icon.parent);
	}
	//---------------------------------------------------------------
	public IconUid AddIcon(RectTransform _icon, Transform _anchor)
	{
		return AddIcon(_icon, _anchor, Vector3.zero);
	}
	//---------------------------------------------------------------
	public IconUid AddIcon(RectTransform _icon, Transform _anchor, Vector3 _delta)
	{
		if(_icon != null && Enable)
		{
			IconUid iconUid = new IconUid();
			Data data =  new Data(_icon, _anchor, _delta);

			m_Icons.Add(iconUid, data);

			// Reparented to this layer and placed at once rather than waiting for the next
			// UpdateIcons.
			_icon.SetParent(transform);
			SetIconPos(data);

			_icon.localScale = new Vector3(0.8f, 0.8f, 1);
			return iconUid;
		}

		return IconUid.Invalid;
	}

	private void SetIconPos(Data icon)
	{
		if(CameraObj)
		{
			// Delta is a world-space offset added before projection. Screen pixels are divided by
			// the scaler scale to get canvas units.
			Vector3 scrPos = CameraObj.WorldToScreenPoint(icon.Anchor.position + icon.Delta);
			scrPos.x /= m_Scaler.transform.localScale.x;
			scrPos.y /= m_Scaler.transform.localScale.y;
			icon.Transform.anchoredPosition = new Vector2(scrPos.x, scrPos.y);
		}		
	}
	//---------------------------------------------------------------
	public IconUid AddPointer(Sprite _icon, Transform _anchor)
	{
		if(_icon != null && Enable)
		{
			Image img = Instantiate<Image>(Pointer);
			img.sprite = _icon;

			RectTransform icon = img.rectTransform;

			icon.SetParent(transform);
			// Starts at the layer's centre; the next UpdateIcons decides whether it shows.
			icon.localPosition = Vector3.zero;
			icon.localRotation = Quaternion.identity;
			icon.localScale = new Vector3(1.5f, 1.5f, 1);

			IconUid iconUid = new IconUid();
			m_Pointers.Add(iconUid,  new Data(icon,  _anchor, Vector3.zero));

			return iconUid;
		}

		return IconUid.Invalid;
	}
	//---------------------------------------------------------------
	public void RemoveIcon(RectTransform _icon)
	{
		// With no match, FirstOrDefault yields a pair with a null Key. Only the first match is
		// removed, and unlike the other removals, its object is neither hidden nor destroyed.
		KeyValuePair<IconUid, Data> icon = m_Icons.FirstOrDefault(p => p.Value.Transform == _icon);
		if(icon.Key != null)
			m_Icons.Remove(icon.Key);
	}

	public void ClearNpcIcons(Transform _anchor)
	{
		// ToArray copies the keys so entries can be removed without changing the dictionary during
		// enumeration. The Transform check skips objects already destroyed.
		var uids = m_Icons.Keys.Where(k => m_Icons[k].Anchor == _anchor).ToArray();
		foreach (var uid in uids)
		{
			if (m_Icons[uid].Transform)
				Destroy(m_Icons[uid].Transform.gameObject);
			m_Icons.Remove(uid);
		}

		uids = m_Pointers.Keys.Where(k => m_Pointers[k].Anchor == _anchor).ToArray();
		foreach (var uid in uids)
		{
			if (m_Pointers[uid].Transform)
				Destroy(m_Pointers[uid].Transform.gameObject);
			m_Pointers.Remove(uid);
		}
	}

	public void RemoveIcon(RectTransform _icon, Transform _anchor)
	{
		KeyValuePair<IconUid, Data> icon = m_Icons.FirstOrDefault(p => p.Value.Anchor == _anchor && p.Value.Transform == _icon);
		if(icon.Key != null)
		{
			m_Icons.Remove(icon.Key);
			// Deactivated first because Destroy only takes effect at the end of the frame.
			icon.Value.Transform.gameObject.SetActive(false);
			Destroy(icon.Value.Transform.gameObject);
		}
		else
			Debug.LogError("can't find icon");
	}
	//---------------------------------------------------------------
	public void RemoveIcon(IconUid uid)
	{
		// Unknown ids, including Invalid, are ignored without logging.
		if(m_Icons.ContainsKey(uid))
		{
			Data icon = m_Icons[uid];
			if(icon != null)
			{
				m_Icons.Remove(uid);
				icon.Transform.gameObject.SetActive(false);
				Destroy(icon.Transform.gameObject);
			}
			else
				Debug.LogError("can't find icon");
		}
	}
	//---------------------------------------------------------------
	public void RemovePointer(IconUid uid)
	{
		if(m_Pointers.ContainsKey(uid))
		{
			Data ptr = m_Pointers[uid];
			if(ptr != null)
			{
				m_Pointers.Remove(uid);
				ptr.Transform.gameObject.SetActive(false);
				Destroy(ptr.Transform.gameObject);
			}
			else
				Debug.LogError("can't find pointer");
		}
	}
	//---------------------------------------------------------------
	public GameObject GetPointer(Transform _anchor)
	{
		Data ptr = m_Pointers.FirstOrDefault(p => p.Value.Anchor == _anchor).Value;
		return ptr != null ? ptr.Transform.gameObject : null;
	}
	//---------------------------------------------------------------
	public void ShowNpcName(Npc npc)
	{
		// Only one name label exists; an earlier one is destroyed before the new one is made.
		if(m_NpcName)
			HideNpcName();

		m_NpcName = Instantiate(NpcName);
		m_NpcName.GetComponent<Text>().text = string.Format("{0} {1}", LC.T(npc.Data.FirstName, false), LC.T(npc.Data.LastName, false));
		// The label sits 0.1 world units below the NPC's origin. UpdateIcons sets its world
		// position directly and rescales it to 1.2 on each call.
		m_NpcNameData = new Data(m_NpcName.GetComponent<RectTransform>(), npc.transform, new Vector3(0, -0.1f, 0));

		m_NpcName.transform.SetParent(NpcName.transform.parent);
		m_NpcName.gameObject.SetActive(true);
	}

	public void HideNpcName()
	{
		if(m_NpcName)
		{
			m_NpcName.gameObject.SetActive(false);
			Destroy(m_NpcName);
		}
	}

	//---------------------------------------------------------------
	class Data
	{
		public RectTransform Transform;
		public Transform Anchor;
		public Vector3 Delta;

		public Data(RectTransform transform, Transform _anchor, Vector3 _delta)
		{
			Transform = transform; 
			Anchor = _anchor;
			Delta = _delta;
		}
	}

	public void OnTimePaused(bool paused)
	{
		this.enabled = !paused;
	}
	//---------------------------------------------------------------
}
