/*
 * Scene HUD that shows the game date, a clock hand, money and state points, and opens the main
 * windows. Start subscribes to Funds change events, which accumulate differences and animate the
 * displayed values after a delay. Update pushes those displayed values to text only when they
 * change. It also drives the clock and day/night state and handles Escape and debug keys. Pausing
 * the application closes open windows and shows the in-game menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class SceneGui : BehaviourSingleton<SceneGui>
{
	public GameObject m_Cheats;
	public GameObject m_Debug;

	public Text m_MoneyText;
	public Text m_MoneyAddText;
	public Text m_MoneyRemoveText;
	public Animator m_MoneyAnimator;

	public Text m_StatePointsText;
	public Text m_StatePointsAddText;
	public Text m_StatePointsRemoveText;
	public Animator m_StatePointsAnimator;

	public Text m_DateText;
	public Transform m_ClockArrow;
	public Animator m_ClockAnimator;

	public Toggle m_AccelerationButton;
	public Button m_PauseButton;

	public PropsInventoryWindow m_PropsInventoryWindow;
	public NpcShopWindow m_NpcShopWindow;
	public ShopWindow m_ShopWindow;
	public ApartmentWindow m_ApartmentWindow;
	public TelegramsController m_Telegram;
	public Worktable m_Worktable;

	public AudioSource m_MoneyAudio;
	public AudioSource m_ClockAudio;

	public Toggle m_FakeToggle;

	public CloudSaveWindow m_CloudSaveWindow;

	public float m_AddMoneyEffectTime = 1f;
	public float m_AddStatePointsEffectTime = 1f;
	/// <summary>
	/// The -1 starting values differ from any real day or amount, so the first Update writes every
	/// label.
	/// </summary>
	int m_OldDay = -1;
	int m_OldMoneyValue = -1;
	int m_MoneyValue;
	int m_MoneyDiff = 0;
	bool m_MoneyEffect = false;
	int m_OldStatePointsValue = -1;
	int m_StatePointsValue;
	int m_StatePointsDiff = 0;
	bool m_StatePointsEffect = false;
	public InGameMenuWindow m_IngameMenu;

	private void Start()
	{
		if( !Debug.isDebugBuild )
		{
			m_Cheats.SetActive( false );
			m_Debug.SetActive( false );
		}

		// Toggling acceleration clears pending input actions and UI focus before changing time
		// speed.
		m_AccelerationButton.onValueChanged.AddListener( (bool value) => {
			BehaviourSingleton<ExtendedInput>.instance.ResetActions();
			EventSystem.current.SetSelectedGameObject( null );
			BehaviourSingleton<TimeManager>.instance.SpeedUp( value );
		} );
		// Differences arriving during an effect are summed into m_MoneyDiff, and only the first
		// starts the animation. The lerp's target is read when the delay ends: +100 then -30 give
		// a 70 roll-up. When it completes, the display snaps to Funds.money.
		BehaviourSingleton<Funds>.instance.ChangeMoneyEvent += (int diff) =>
		{
			m_MoneyDiff = m_MoneyDiff + diff;

			float pausetime = 1.25f;
			float roll = 0.87f;
			// A zero or negative total uses the remove label and a longer pause with a smaller
			// roll value.
			if ( m_MoneyDiff > 0 )
			{
				m_MoneyAddText.text = m_MoneyDiff.ToString();
			}
			else
			{
				m_MoneyRemoveText.text = m_MoneyDiff.ToString();
				pausetime = 1.30f;
				roll = 0.79f;
			}
			m_MoneyAudio.Play();

			if( !m_MoneyEffect )
			{
				m_MoneyEffect = true;
				m_MoneyAnimator.SetTrigger( m_MoneyDiff > 0 ? "Add" : "Remove" );
				Misc.DelayedAction( this, pausetime, () => 
					StartCoroutine( 
						Actions.Lerp( m_MoneyValue, m_MoneyValue + m_MoneyDiff, roll, ( float val, bool complete ) => {
						m_MoneyValue = ( int )val;
						if( complete )
						{
							m_MoneyDiff = 0;
							m_MoneyEffect = false;
							m_MoneyValue = BehaviourSingleton<Funds>.instance.money;
						}
					} ) ), true );
			}
		};
		// Same scheme as money, but the lerp target is Funds.statePoints read when the delay ends,
		// not the displayed value plus the difference.
		BehaviourSingleton<Funds>.instance.ChangeStatePointsEvent += (int diff) =>
		{
			m_StatePointsDiff = m_StatePointsDiff + diff;

			float pausetime = 1.25f;
			float roll = 0.87f;
			if ( m_StatePointsDiff > 0 )
			{
				m_StatePointsAddText.text = m_StatePointsDiff.ToString();
			}
			else
			{
				m_StatePointsRemoveText.text = m_StatePointsDiff.ToString();
				pausetime = 1.30f;
				roll = 0.79f;
			}
			m_MoneyAudio.Play();

			if( !m_StatePointsEffect )
			{
				m_StatePointsEffect = true;
				m_StatePointsAnimator.SetTrigger( m_StatePointsDiff > 0 ? "Add" : "Remove" );
				Misc.DelayedAction( this, pausetime, () => 
					StartCoroutine( 
						Actions.Lerp( m_StatePointsValue, BehaviourSingleton<Funds>.instance.statePoints, roll, ( float val, bool complete ) => {
						m_StatePointsValue = ( int )val;
						if( complete )
						{
							m_StatePointsDiff = 0;
							m_StatePointsEffect = false;
							m_StatePointsValue = BehaviourSingleton<Funds>.instance.statePoints;
						}
					} ) ), true );
			}
		};
		// The in-game menu is found under the OverlappingWindows object, including inactive
		// children.
		m_IngameMenu = GameObject.Find("OverlappingWindows").GetComponentInChildren<InGameMenuWindow>(true);
		if( m_Telegram )
			m_Telegram.Init();
	}

	public void AccelerationOff()
	{
		m_AccelerationButton.isOn = false;
	}

	public void PauseOff()
	{
		Debug.LogError("TODO: Need implementation!");
	}

	public GameObject FindChildObject( string path )
	{
		return transform.FindChild( path ).gameObject;
	}

	public void ShowPropsInventoty( SearchableProps o )
	{
		AccelerationOff();
		m_PropsInventoryWindow.Show( o );
	}

	public void ClosePropsInventory()
	{
		m_PropsInventoryWindow.Close();
	}
		
	void Update()
	{
		var now = BehaviourSingleton<TimeManager>.instance.DateTime;
		// The date label is rebuilt only when the day changes; Japanese and Korean use a localized
		// pattern with the month as a number or a name.
		if( m_OldDay != now.Day )
		{
			if( BehaviourSingleton<Localization>.instance.m_Settings.lang.Sre == "jp" )
			{
				m_DateText.text = string.Format( LC.T(14026), now.Month, now.Day );
			}
			else if( BehaviourSingleton<Localization>.instance.m_Settings.lang.Sre == "ko" )
			{
				m_DateText.text = string.Format( LC.T(14026), Misc.MonthToString( now.Month ), now.Day );
			}
			else
			{
				m_DateText.text = string.Format( "{0} {1}", now.Day.ToString(), Misc.MonthToString( now.Month ) );
			}

			m_OldDay = now.Day;
		}
		if( m_OldMoneyValue != m_MoneyValue )
		{
			m_MoneyText.text = m_MoneyValue.ToString();
			m_OldMoneyValue = m_MoneyValue;
		}
		if( m_OldStatePointsValue != m_StatePointsValue )
		{
			m_StatePointsText.text = m_StatePointsValue.ToString();
			m_OldStatePointsValue = m_StatePointsValue;
		}

		// The hand turns 30 degrees per hour, negative for clockwise; 15:30 gives (3 + 0.5) × 30 =
		// -105 degrees.
		var angle = -( ( now.Hour % 12 ) + now.Minute / 60f + now.Second / 3600f ) * 360f / 12f;
		m_ClockArrow.transform.localEulerAngles = new Vector3( 0f, 0f, angle );

		if( Debug.isDebugBuild )
		{
			if( Input.GetKeyDown( KeyCode.C ) )
			{
				m_Cheats.SetActive( !m_Cheats.activeSelf );
				m_Debug.SetActive( !m_Debug.activeSelf );
			}

			// Saves once when I, O and P are all held and one of them was pressed this frame.
			if( Input.GetKey(KeyCode.I) && Input.GetKey(KeyCode.O) && Input.GetKey(KeyCode.P) && ( Input.GetKeyDown(KeyCode.I) || Input.GetKeyDown(KeyCode.O) || Input.GetKeyDown(KeyCode.P) ) )
			{
				SaveLoadController.instance.Save();
			}
		}

		// Short-circuiting means no window is closed while a cloud save is in progress; the menu
		// opens only when nothing was closed.
		if( Input.GetKeyDown( KeyCode.Escape )	&& !m_CloudSaveWindow.m_IsInProgress && !BehaviourSingleton<CloseableWindowsStack>.instance.CloseTopWindow() )
		{
			m_IngameMenu.Show();
		}
		// Daytime is from the dawn hour inclusive to the sundown hour exclusive, and the clock
		// sound plays only on the frame the state flips.
		bool day = now.Hour >= BalanceSingleton<GameSettings>.instance.m_DawnHour && now.Hour < BalanceSingleton<GameSettings>.instance.m_SundownHour;
		if (m_ClockAnimator.GetBool("day") != day) 
			m_ClockAudio.Play();
		m_ClockAnimator.SetBool ("day", day);
	}

	/// <summary>
	/// Sets the displayed values directly, without the animated effect.
	/// </summary>
	public void UpdateFunds( int money, int state_points )
	{
		m_MoneyValue = money;
		m_StatePointsValue = state_points;
	}

	public void ShowNpcShopWindow( Npc npc )
	{
		m_NpcShopWindow.Show( npc );
	}

	public void ShowApartmentWindow( Apartment apartment )
	{
		BehaviourSingleton<Book>.instance.OpenDossierPage( apartment );
		BehaviourSingleton<Book>.instance.Show(true);
	}

	public void ShowWorktable()
	{
		AccelerationOff();
		m_Worktable.Show( true );
	}

	public void ShowRateWindow()
	{
		RateAppWindow.ShowRateWindow();
	}

	public void DisableInventoryToggles()
	{
		m_FakeToggle.isOn = true;
	}

	public void SaveGameCheat()
	{
		SaveLoadController.instance.Save();
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if( pauseStatus && !CloseableWindowsStack.DontClose )
		{
			if( m_CloudSaveWindow && !m_CloudSaveWindow.m_IsInProgress )
			{
				var deepIn = 0;
				// Closes top windows until none closes, stopping after the 102nd close to avoid
				// looping forever.
				while( BehaviourSingleton<CloseableWindowsStack>.instance.CloseTopWindow() )
				{
					if( deepIn++ > 100 )
					{
						Debug.LogError("Noclosable window detected!");
						break;
					}
				}
				m_IngameMenu.Show();
			}
		}
	}
}
