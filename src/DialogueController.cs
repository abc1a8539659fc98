/*
 * Runs a two-sided dialogue panel: one side holds the NPC avatar and answer bubble, the other the
 * player avatar and choice button. Start hides everything, SetOrientation picks the NPC's side and
 * shows one bubble on each side, and the start and end handlers show or hide the panel together
 * with the click blocker and the camera drag lock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogueController : BehaviourSingleton<DialogueController> {

	[Header( "Controller" )]
	public string ContinueLabel;
	public Sprite Player;
	public Color PlayerBubbleColor;
	public GameObject Widget;

	[Header( "Input Buttons and Stuff" )]
	public Button RightChoice;
	public Text RightAnswer;
	public RawImage RightAvatar;

	[Space]
	public Button LeftChoice;
	public Text LeftAnswer;
	public RawImage LeftAvatar;

	private Image m_Blocker;
	private List<Button> m_Buttons;
	private RawImage m_NpcAvatar;
	private Text m_Answer;
	private Button m_Choice;

	/// <summary>
	/// m_NpcAvatar is only assigned in SetOrientation, so that must run before this.
	/// </summary>
	public void SetNpcAvatar( Sprite _sprite )
	{
		m_NpcAvatar.texture = _sprite.texture;
	}

	// Use this for initialization
	void Start () {

		m_Blocker = GetComponent<Image>();
		Widget.SetActive( false );

		m_Buttons = new List<Button>();
		DisableAll();

		// Both choice buttons end up with no click listeners.
		RightChoice.onClick.RemoveAllListeners();
		LeftChoice.onClick.RemoveAllListeners();
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// With _right true the NPC takes the right avatar and answer while the player gets the left
	/// choice and avatar; false mirrors this. DisableAll runs first so only the chosen answer and
	/// choice stay visible.
	/// </summary>
	public void SetOrientation( bool _right )
	{
		DisableAll();

		if ( _right )
		{
			m_NpcAvatar = RightAvatar;
			m_Answer = RightAnswer;
			m_Choice = LeftChoice;

			LeftAvatar.texture = Player.texture;
		}
		else
		{
			m_NpcAvatar = LeftAvatar;
			m_Answer = LeftAnswer;
			m_Choice = RightChoice;

			RightAvatar.texture = Player.texture;
		}

		m_Answer.gameObject.SetActive( true );
		m_Choice.gameObject.SetActive( true );

		// Both tints go through the Image on the element's parent: the NPC bubble becomes white
		// and the player bubble PlayerBubbleColor.
		m_Answer.transform.parent.GetComponent<Image>().color = Color.white;
		m_Choice.transform.parent.GetComponent<Image>().color = PlayerBubbleColor;
	}

	private void DisableAll()
	{
		RightChoice.gameObject.SetActive( false );
		RightAnswer.gameObject.SetActive( false );

		LeftChoice.gameObject.SetActive( false );
		LeftAnswer.gameObject.SetActive( false );
	}

	private void OnStartedHandler()
	{
		// m_Blocker is the Image on this same object, fetched in Start.
		m_Blocker.enabled = true;
		Widget.SetActive( true );
		RTSCameraController.instance.LockDrag = true;
	}

	private void OnEndedHandler()
	{
		m_Blocker.enabled = false;
		Widget.SetActive( false );
		RTSCameraController.instance.LockDrag = false;
	}
}
