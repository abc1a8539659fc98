/*
 * Tracks a main tutorial and a characteristic tutorial whose steps are shown through StepsViews,
 * which is indexed by the Steps enum. Neither shows steps until it is both started and activated
 * through ActivateTutorial. The enable methods show a view. The disable methods hide it and record
 * it so it never shows again, while HideStep hides it without recording. The flags, the
 * characteristic button state and the disabled-step list are written and read back through
 * SaveLoadHandler in a fixed order.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.UI;

public class WorktableTutorial : BaseBehaviour, SaveLoadHandler
{
	///////////////////////////////////////////////////////////////////////////
	/// Steps 

	public enum Steps
	{
		OpenReport = 0,
		ReportSend,
		Reported,
		OpenBook,
		OpenDossier,
		OpenReportForbidden,
		FoundEvidence,
        SendCharacteristic,
        OpenDossierCharacteristic,
        CharacteristicSent,
        OpenBookCharactertistic,
        StepsCount,
	}

	public Button characteristicButton;
    public Button characteristicButtonDisable;
    bool isCharacteristicEnabled = false;

	public GameObject[] StepsViews;
	public bool isBookOpened;

	bool m_Started;
    bool m_CharacteristicsStarted;
    bool m_TutorialActive;

	/// <summary>
	/// The order must match OnLoad exactly: six bools, then the count, then each disabled step.
	/// </summary>
	void SaveLoadHandler.OnSave(Queue<object> data)
	{
		data.Enqueue(gameObject.activeSelf);
        data.Enqueue(isCharacteristicEnabled);
		data.Enqueue(isBookOpened);
		data.Enqueue(m_Started);
        data.Enqueue(m_CharacteristicsStarted);
        data.Enqueue(m_TutorialActive);

		data.Enqueue(m_DisabledSteps.Count);
		for(int i = 0; i < m_DisabledSteps.Count; i++)
		{
			data.Enqueue(m_DisabledSteps[i]);
		}
	}

	void SaveLoadHandler.OnLoad(Queue<object> data)
	{
		gameObject.SetActive((bool)data.Dequeue());

		// In the BlissfulSleep chapter the saved button state is overridden to enabled.
		bool cursorEnabled = (bool)data.Dequeue();

		// all characteristic chapters should have characteristics
		if (BalanceSingleton<ChaptersSettings>.instance && BalanceSingleton<ChaptersSettings>.instance.CurrentChapter == ChaptersSettings.Chapters.BlissfulSleep)
		{
			cursorEnabled = true;			
		}
		EnableCharacteristicButton(cursorEnabled);

		isBookOpened = (bool)data.Dequeue();

		m_Started = (bool)data.Dequeue();

        m_CharacteristicsStarted = (bool)data.Dequeue();

        m_TutorialActive = (bool)data.Dequeue();

		int count = (int)data.Dequeue();
		for(int i = 0; i < count; i++)
		{
			// The cast through int unboxes the saved Steps value. Entries are appended to whatever
			// the list already holds.
			m_DisabledSteps.Add((Steps)(int)data.Dequeue());
		}
	}

	string SaveLoadHandler.HandlerID()
	{
		return SaveLoadManager.GetUID(gameObject);
	}

    void Awake()
    {
        SaveLoadManager.Handle(this);
    }

    ////////////////////////////////////////////////////////////////////////////
    /// contols

    static WorktableTutorial _instance = null;

	/// <summary>
	/// Found lazily under the SceneGui's "book" child, then cached.
	/// </summary>
	public static WorktableTutorial instance
	{
		get
		{			
            if (_instance == null)
				_instance = BehaviourSingleton<SceneGui>.instance.transform.FindChild("book").GetComponent<WorktableTutorial>();			
			return _instance;
		}
	}	

	public bool IsStarted()
	{
		return m_Started && m_TutorialActive;
	}

    public bool IsCharacteristicStarted()
    {
        return m_CharacteristicsStarted && m_TutorialActive;
    }

    public void ActivateTutorial()
    {
        m_TutorialActive = true;
    }
    
    public void StartCharacteristicsTutorial()
    {
        // Requires at least one view, no more than StepsCount, and none null or destroyed.
        // Otherwise it logs an error and leaves the flag unset.
        if (StepsViews.Length == 0 ||
            StepsViews.Length > (int)Steps.StepsCount ||
            StepsViews.Any(v => !v))
        {
            Debug.LogError("wrong number of steps");
            return;
        }
        m_CharacteristicsStarted = true;
    }

    public void EndCharacteristicsTutorial()
    {
        Misc.Modify(StepsViews, o =>
        {
            if (o != null)
            {
                o.SetActive(false);
            }
            else
            {
                Debug.LogError("Step NULL");
            }
        });

        m_CharacteristicsStarted = false;
    }

	public void StartTutorial()
	{
		if(StepsViews.Length == 0 || 
			StepsViews.Length > (int)Steps.StepsCount ||
			StepsViews.Any(v => !v))
		{
			Debug.LogError("wrong number of steps");
			return;
		}

		m_Started = true;
	}

	public void EndTutorial()
	{
		Misc.Modify(StepsViews, o =>
		{
			if(o != null)
			{
				o.SetActive(false);
			}
			else
			{
				Debug.LogError("Step NULL");
			}
		});

		m_Started = false;
	}

	///////////////////////////////////////////////////////////////////////////
	/// Actions

	public bool CheckNpcDossier(Npc npc)
	{
		return npc.name == "disgasting";
	}

	public bool CheckNpcKlausDossier(Npc npc)
	{
		return (npc.name == "last_landlord");
	}

	List<Steps> m_DisabledSteps = new List<Steps>();

	/// <summary>
	/// Shows nothing unless the main tutorial is started and activated, this object is active, and
	/// the step was not disabled earlier.
	/// </summary>
	public void EnableStep(Steps step)
	{
		if(!m_Started || 
            !m_TutorialActive ||
			!gameObject.activeSelf ||
			m_DisabledSteps.Contains(step))
			return;

		StepsViews[(int)step].SetActive(true);
	}

	public bool CheckStep(Steps step)
	{
		return StepsViews[(int)step].activeSelf;
	}

	/// <summary>
	/// Records the step, so later EnableStep calls for it do nothing. Unlike EnableStep, it does
	/// not check m_TutorialActive.
	/// </summary>
	public void DisableStep(Steps step)
	{
		if(!m_Started || 
			!gameObject.activeSelf ||
			m_DisabledSteps.Contains(step))
			return;

		StepsViews[(int)step].SetActive(false);
		m_DisabledSteps.Add(step);
	}

    public void EnableCharacteristicStep(Steps step)
    {
        if (!m_CharacteristicsStarted ||
            !m_TutorialActive ||
            !gameObject.activeSelf ||
            m_DisabledSteps.Contains(step))
            return;

        StepsViews[(int)step].SetActive(true);
    }

    public void EnableCharacteristicBookStep()
    {
        if (!m_CharacteristicsStarted ||
            !m_TutorialActive ||
            !gameObject.activeSelf ||
            m_DisabledSteps.Contains(Steps.OpenBookCharactertistic))
            return;

        StepsViews[(int)Steps.OpenBookCharactertistic].SetActive(true);
    }

    /// <summary>
    /// Hides the step without recording it, so it can be enabled again.
    /// </summary>
    public void HideStep(Steps step)
    {
        if (!gameObject.activeSelf || !StepsViews[(int)step].activeSelf)
            return;

        StepsViews[(int)step].SetActive(false);
    }

    /// <summary>
    /// Shares the disabled list with DisableStep, so a step disabled through either path stays off
    /// for both.
    /// </summary>
    public void DisableCharacteristicStep(Steps step)
    {
        if (!m_CharacteristicsStarted ||
            !gameObject.activeSelf ||
            m_DisabledSteps.Contains(step))
            return;

        StepsViews[(int)step].SetActive(false);
        m_DisabledSteps.Add(step);
    }

    /// <summary>
    /// The two buttons are complementary. Enabling makes the main button interactable and hides the
    /// other one, and disabling shows the other one.
    /// </summary>
    public void EnableCharacteristicButton(bool _enable)
    {
        isCharacteristicEnabled = _enable;

        characteristicButton.interactable = _enable;
        characteristicButtonDisable.gameObject.SetActive(!_enable);
        characteristicButtonDisable.interactable = !_enable;
    }
}
