/*
 * Load-game dialog with one ListView and one tab Button per game mode. Reload fills each list with
 * the saves of that mode. Each LoadButton row reports its toggle to SavesWindow, which enables OK
 * only while a row is selected. Show and Close push and pop the window stack and pause or resume
 * TimeManager when one exists. While the window is enabled, it reloads on every new save. Load
 * either loads the selected save or shows the nag screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;

public class LoadButton : MonoBehaviour 
{
	public Image Screenshot;
	public Text Date;
	public Text Name;

	public Toggle m_ToggleButton;

	public Text ModeText;
	public string[] ModeNames;
	public Color[]  ModeColors;

	public SavesWindow m_SavesWindow;
	public SaveLoadData m_Data;

	public void Init(SaveLoadData data) 
	{
		gameObject.SetActive(true);

		m_Data = data;

		m_SavesWindow = GetComponentInParent<SavesWindow>();
		if (Screenshot)
		{
			Screenshot.gameObject.SetActive(false);
		}
		Date.text = Misc.ToString(m_Data.date, true);
		Name.text = LC.T(Path.GetFileNameWithoutExtension(m_Data.name), true);
		// data.mode indexes ModeNames and ModeColors, so each array needs an entry for every mode.
		ModeText.text = ModeNames[data.mode];
		ModeText.color = ModeColors[data.mode];
	}

	public void OnToggleValueChanged()
	{
		// Unchecking sends null, which clears the selection and disables OK.
		m_SavesWindow.OnSelectLoadButton(m_ToggleButton.isOn ? this : null);
	}
}

public class SavesWindow : MonoBehaviour 
{
	public  ListView[] List;
	public  Button[]   Buttons;

	public Color DisabledButtonTextColor;
	public Sprite DisabledButtonSprite;

	public Button m_OkButton;

	LoadButton m_SelectedLoadButton;

	public void Show()
	{
		gameObject.SetActive(true);
		GuiManager.instance.IncLayer();
		GuiManager.instance.FocusCenter(GetComponent<WindowOutline>(), true, true);
		GetComponent<CloseableWindow>().AddToStack();

		// The null check lets the window open where no TimeManager exists.
		if (BehaviourSingleton<TimeManager>.instance != null)
		{
			BehaviourSingleton<TimeManager>.instance.Pause(true);
		}

		m_OkButton.interactable = false;
	}

	public void Close()
	{
		gameObject.SetActive(false);
		GuiManager.instance.CloseMiddle();
		GetComponent<CloseableWindow>().RemoveFromStack();

		if (BehaviourSingleton<TimeManager>.instance != null)
		{
			BehaviourSingleton<TimeManager>.instance.Pause(false);
		}
	}

	private void Reload() 
	{
		// Clicks the current mode's tab first, so that mode's list is the one showing.
		Buttons[BalanceSingleton<GameSettings>.instance.CURRENT_MODE].onClick.Invoke();
		Misc.ModifyIndexed(List, (l, i) => {
			l.Clear();
			// A save goes into the list whose index equals its mode, e.g. a mode-1 save goes into
			// List[1].
			Misc.Modify(SaveLoadManager.GetSaves(), delegate(SaveLoadData s) {
                if (s.mode == i)
                {
					var create = l.CreateItem();
					create.GetComponent<LoadButton>().Init(s);
				}
			});

			// Tabs for empty modes are disabled and greyed, except the current mode's tab.
			if (l.Length == 0 && i != BalanceSingleton<GameSettings>.instance.CURRENT_MODE)
			{
				Buttons[i].GetComponent<Button>().enabled = false;
				Buttons[i].GetComponentInChildren<Text>().color = DisabledButtonTextColor;
				Buttons[i].GetComponent<Image>().overrideSprite = DisabledButtonSprite;
			}
		});
	}

	public void OnSelectLoadButton(LoadButton button)
	{
		m_SelectedLoadButton = button;
		m_OkButton.interactable = m_SelectedLoadButton != null;
	}

	void OnEnable()
	{
		Reload();
		SaveLoadController.instance.OnNewSave += Reload;
	}

	void OnDisable()
	{
		SaveLoadController.instance.OnNewSave -= Reload;
	}

	public void Load()
	{
		if (m_SelectedLoadButton != null)
		{
			// If the save's quest cannot be played, the window stays open and the nag screen is
			// shown instead.
			if(NagscreensControler.CanPlayQuest(m_SelectedLoadButton.m_Data.name))
			{
				Close();
				SaveLoadController.instance.Load(m_SelectedLoadButton.m_Data);
			}
			else
			{
				// Searches the parent's children, including inactive ones, so a hidden nag screen
				// is found too.
				var nsc = transform.parent.GetComponentInChildren<NagscreensControler>(true);
				if (nsc != null)
				{
					nsc.Show(false);
				}
			}
		}
	}

	public void ResetChoise()
	{
		if (m_SelectedLoadButton != null)
		{
			m_SelectedLoadButton.m_ToggleButton.isOn = false;
		}
	}

	void Update()
	{
		Action<int> loadButton = (index) => {
			// The bumpers pick tabs 0 and 1. Tabs that are out of range or disabled by Reload are
			// ignored.
			if (index < Buttons.Length && Buttons[index].enabled)
			{
				Buttons[index].onClick.Invoke();
			}
		};

		if (InputService.action.LeftBumper.WasPressed)
		{
			loadButton(0);
		}
		else if (InputService.action.RightBumper.WasPressed)
		{
			loadButton(1);
		}
	}
}
