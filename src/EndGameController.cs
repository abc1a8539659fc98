/*
 * Tracks story outcome scores and turns them into an ending. Each storyline in Endings holds a
 * score per outcome id. The cheat and story methods add to or overwrite these scores. An ending
 * request sets a flag and starts EndGameAsync. That coroutine fades out, loads the final comics
 * scene, and pushes the flags plus each storyline's top-scoring index into the scene's
 * "EndGameSequence" Animator. Family deaths take a separate path: FamilyMemberDeath pauses the
 * game and swaps camera and music settings, and FamilyMemberDeathFinish must be called afterwards
 * to put them back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using FullSerializer;
using UnityEngine.UI;

public class EndGameController : BaseBehavior, SaveLoadHandler {

	public Animator FadeInAnimator;
	public Animator FamilyDeathAnimator;
	public RawImage FamilyDeathCutscene;

	/// <summary>
	/// Storylines, each with its named outcome scores; this list is the only state saved and
	/// restored through SaveLoadHandler.
	/// </summary>
	public List<EndGame> Endings ;

	/// <summary>
	/// Set by the matching ending methods just before the ending coroutine starts and never cleared
	/// here, so they stay true for this object's lifetime.
	/// </summary>
	bool m_Death;
	bool m_Arrest;
	bool m_NoMansSky;
	bool m_Explosion;
	bool m_ShowDebug;
	/// <summary>
	/// Far clip plane and music smoothing saved by FamilyMemberDeath, restored by
	/// FamilyMemberDeathFinish; a second death before the finish overwrites them.
	/// </summary>
	float m_FarClipingTmp;
	float m_SmoothTimeTmp;

	public Text StateText;
	public Text WarText;
	public Text FamilyText;



	public enum BlissfulDreamEndings
	{
		Blackmail,
		Contract,
		EscapeMoney,
		EscapeNoMoney,
		Euthanasia
	}

	/// <summary>
	/// Endings missing from this map are read as false when the Animator parameters are set.
	/// </summary>
	Dictionary<BlissfulDreamEndings, bool> m_BlissfulDreamEndings = new Dictionary<BlissfulDreamEndings, bool>();

	#region Save/Load

	void SaveLoadHandler.OnSave(Queue<object> data)
	{
		// OnLoad dequeues a single object and casts it back to List<EndGame>, so this must stay
		// the only enqueue and keep its type.
		data.Enqueue(Endings);
	}

	void SaveLoadHandler.OnLoad(Queue<object> data)
	{
		Endings = (List<EndGame>) data.Dequeue();
	}

	string SaveLoadHandler.HandlerID()
	{
		return SaveLoadManager.GetUID(gameObject);
	}

	#endregion

	static public EndGameController instance { get; private set; }

	/// <summary>
	/// Keeps the first instance across scene loads; any later copy destroys its own GameObject at
	/// once, leaving instance pointing at the survivor.
	/// </summary>
	void Start()
	{
		if (instance == null) 
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		} 
		else 
		{
			DestroyImmediate(gameObject);
		}
	}

	void Update()
	{
		if (SaveLoadManager.IsLoadInProgress)
		{
			return;
		}

		// The overlay is visible only while LeftShift and N are both held, and is not updated
		// during a load.
		m_ShowDebug = Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.N);
	}

	void OnGUI()
	{
		if (Debug.isDebugBuild)
		{
			if (m_ShowDebug)
			{
				int left = 250;
				int top = 20;
				int width = 200;
				int height = 20;
				int height_separator = 30;
				// Each storyline name is drawn on its own 20 px row, then each "value - id" pair
				// on the rows below, indented 30 px.
				for (int eI = 0; eI < Endings.Count; ++eI)
				{
					top += height;
					GUI.Label(new Rect(left, top, width, height), Endings[eI].Name);
					for (int vI = 0; vI < Endings[eI].Values.Count; ++vI)
					{
						top += height;
						GUI.Label(new Rect(height_separator + left, top, width, height), Endings[eI].Values[vI].Value + " - " + Endings[eI].Values[vI].Id);
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds vlaue to every score whose Id matches, across all storylines; returns true only when no
	/// score matched.
	/// </summary>
	public bool ChangeValue(EndGame.EndGameIds id, int vlaue)
	{
		bool error = true;
		Endings.Modify(e => {
			e.Values.Modify(v => {
				if (v.Id == id)
				{
					v.Value += vlaue;
					error = false;
				}
			});
		});

		if (Debug.isDebugBuild)
		{
			UpdateCheatUI ();
		}

		return error;
	}

	/// <summary>
	/// Feeds the ending state to the final scene's Animator: the four bool flags, one bool per
	/// BlissfulDreamEndings name, and one integer per storyline named after EndGame.Name.
	/// </summary>
	void EndGame(Animator animator)
	{
		animator.SetBool("Death", m_Death);
		animator.SetBool("Arrest", m_Arrest);
		animator.SetBool("NoMansSky", m_NoMansSky);
		animator.SetBool("Explosion", m_Explosion);

		typeof(BlissfulDreamEndings).GetEnumValues().Cast<BlissfulDreamEndings>().Modify(e => {
			bool value = false; m_BlissfulDreamEndings.TryGetValue(e, out value);
			animator.SetBool(System.Enum.GetName(typeof(BlissfulDreamEndings), e), value);
		});

		// The integer is the index of the first strictly highest score; scores [0,3,3] give 1, and
		// all scores at or below zero give 0.
		foreach (var e in Endings)
		{
			int max = 0;
			int maxI = 0;
			for (int i = 0; i < e.Values.Count; ++i)
			{
				if (e.Values[i].Value > max)
				{
					max = e.Values[i].Value;
					maxI = i;
				}
			}
			animator.SetInteger(e.Name, maxI);
		}
	}

	[InspectorButton]
	public void EndGame()
	{
		StartCoroutine(EndGameAsync());
	}

	[InspectorButton]
	public void Death()
	{
		m_Death = true;
		StartCoroutine(EndGameAsync());
	}

	[InspectorButton]
	public void Arrest()
	{
		m_Arrest = true;
		StartCoroutine(EndGameAsync());
	}

	public enum FamilyMember
	{
		Wife,
		Son,
		Daughter
	}

	/// <summary>
	/// Stops acceleration, cuts the music's smoothing to zero so the end track starts at once, and
	/// shows the cutscene for the given member while game time is paused.
	/// </summary>
	public void FamilyMemberDeath(FamilyMember member)
	{
		BehaviourSingleton<SceneGui>.instance.AccelerationOff();

		m_SmoothTimeTmp = BehaviourSingleton<MusicPlayer>.instance.SmoothTime;
		BehaviourSingleton<MusicPlayer>.instance.SmoothTime = 0.0f;
		BehaviourSingleton<MusicPlayer>.instance.PlayTheEndTrack();
		BehaviourSingleton<MusicPlayer>.instance.PauseSounds();

		FamilyDeathAnimator.gameObject.SetActive(true);
		FamilyDeathAnimator.SetInteger("Member", (int)member);
		// Skeletons are reset and switched to unscaled time so they play from the start even
		// though TimeManager pauses the game below.
		FamilyDeathAnimator.gameObject.GetComponentsInChildren<SkeletonAnimation>(true).Modify(
			(a) =>
			{
				a.Reset();
				a.UnscaledTime = true;
			}
		);
		m_FarClipingTmp = Camera.main.farClipPlane;
		// A far plane of 1 unit hides the world behind the cutscene; the previous value is kept
		// for the finish call.
		Camera.main.farClipPlane = 1.0f;
		
		FamilyDeathCutscene.gameObject.SetActive(true);

		BehaviourSingleton<TimeManager>.instance.Pause(true);
	}

	/// <summary>
	/// Undoes FamilyMemberDeath in reverse: camera, music, cutscene objects, then unpauses time.
	/// </summary>
	public void FamilyMemberDeathFinish()
	{
		Camera.main.farClipPlane = m_FarClipingTmp;
		BehaviourSingleton<MusicPlayer>.instance.PlayNormalTrack();
		BehaviourSingleton<MusicPlayer>.instance.UnpauseSounds();
		BehaviourSingleton<MusicPlayer>.instance.SmoothTime = m_SmoothTimeTmp;

		FamilyDeathCutscene.gameObject.SetActive(false);
		FamilyDeathAnimator.gameObject.SetActive(false);
		BehaviourSingleton<TimeManager>.instance.Pause(false);

		// Returns screen sleep to the system setting; EndGameAsync set it to never sleep.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	[InspectorButton]
	public void NoMansSky()
	{
		m_NoMansSky = true;
		StartCoroutine(EndGameAsync());
	}

	[InspectorButton]
	public void Explosion()
	{
		m_Explosion = true;
		StartCoroutine(EndGameAsync());
	}

	[InspectorButton]
	public void FamilyMemberDeathDaughter()
	{
		FamilyMemberDeath(FamilyMember.Daughter);
	}

	[InspectorButton]
	public void FamilyMemberDeathSon()
	{
		FamilyMemberDeath(FamilyMember.Son);
	}

	[InspectorButton]
	public void FamilyMemberDeathWife()
	{
		FamilyMemberDeath(FamilyMember.Wife);
	}

	[InspectorButton]
	public void DlcBlackmail()
	{
		DlcEndGame(BlissfulDreamEndings.Blackmail);
	}

	[InspectorButton]
	public void DlcContract()
	{
		DlcEndGame(BlissfulDreamEndings.Contract);
	}

	[InspectorButton]
	public void DlcEscapeMoney()
	{
		DlcEndGame(BlissfulDreamEndings.EscapeMoney);
	}

	[InspectorButton]
	public void DlcEscapeNoMoney()
	{
		DlcEndGame(BlissfulDreamEndings.EscapeNoMoney);
	}

	[InspectorButton]
	public void DlcEuthanasia()
	{
		DlcEndGame(BlissfulDreamEndings.Euthanasia);
	}

	public void DlcEndGame(BlissfulDreamEndings ending)
	{
		// Marks this ending so that EndGame(Animator) sets its bool parameter true once the final
		// scene loads.
		m_BlissfulDreamEndings[ending] = true;
		StartCoroutine(EndGameAsync());
	}

	/// <summary>
	/// Shared tail of every ending request; the flags must be set before this starts, because they
	/// are read only after the scene load.
	/// </summary>
	IEnumerator EndGameAsync()
	{
		BehaviourSingleton<SceneGui>.instance.AccelerationOff();
		FadeInAnimator.SetTrigger("fade_in");
		// Real-time wait, so it holds while time is paused or scaled: FadeIn clip length plus one
		// second. The Animator's controller must contain a clip named "FadeIn".
		yield return new WaitForSecondsRealtime(FadeInAnimator.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == "FadeIn").length + 1.0f);
		yield return SaveLoadController.instance.LoadScene(ChapterSettings.SceneTypes.FinalComics, null);
		// Time scale is reset after the load, so the final scene runs at normal speed whatever the
		// game had set.
		Time.timeScale = 1.0f;
		FadeInAnimator.SetTrigger("fade_out");
		// Requires an active GameObject named "EndGameSequence" with an Animator in the newly
		// loaded scene.
		EndGame(GameObject.Find("EndGameSequence").GetComponent<Animator>());
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	/// <summary>
	/// Same matching as ChangeValue, but overwrites the score instead of adding; returns true when
	/// no id matched.
	/// </summary>
	public bool SetValue(EndGame.EndGameIds id, int vlaue)
	{
		bool error = true;
		Endings.Modify(e => {
			e.Values.Modify(v => {
				if (v.Id == id)
				{
					v.Value = vlaue;
					error = false;
				}
			});
		});

		if (Debug.isDebugBuild)
		{
			UpdateCheatUI ();
		}

		return error;
	}

	public int war_idx = 2;
	public int family_idx = 5;
	/// <summary>
	/// Cycles war_idx through ids 2 to 4 and wraps at both ends (4 up goes to 2, 2 down goes to 4).
	/// Only the chosen id ends with score 1, so it wins the max in EndGame(Animator).
	/// </summary>
	public void ModifyWar(bool _inc){
		if(_inc){
			war_idx ++;
			if(war_idx > 4){
				war_idx = 2;
			}
		}else{
			war_idx --;
			if(war_idx < 2){
				war_idx = 4;
			}
		}
		for(int i = 2; i <= 4; i++){
			SetValue((EndGame.EndGameIds)i,0);
		}
		SetValue((EndGame.EndGameIds)war_idx,1);
	}

	public void ModifyState(bool _inc){
		if(!_inc){
			// Decrement selects Government and increment selects Revolution, each by zeroing the
			// other.
			SetValue(global::EndGame.EndGameIds.Government, 1);
			SetValue(global::EndGame.EndGameIds.Revolution, 0);
		}
		else{
			SetValue (global::EndGame.EndGameIds.Government, 0);
			SetValue (global::EndGame.EndGameIds.Revolution, 1);
		}
	}

	/// <summary>
	/// Cycles family_idx from HomeAlone up to MigrationDaughter and wraps at both ends. It zeroes every id in
	/// that range, then gives the chosen one a score of 1.
	/// </summary>
	public void FamilyState(bool _inc){
		int min = (int)global::EndGame.EndGameIds.HomeAlone;
		int max = (int)global::EndGame.EndGameIds.MigrationDaughter;
		if(_inc){
			family_idx ++;
			if(family_idx > max){
				family_idx = min;
			}
		}else{
			family_idx --;
			if(family_idx < min){
				family_idx = max;
			}
		}
		for(int i = min; i <= max; i++){
			SetValue((EndGame.EndGameIds)i,0);
		}
		SetValue((EndGame.EndGameIds)family_idx,1);
	}

	/// <summary>
	/// Shows each State, War and Family storyline's winning index in its text field, picked with
	/// the same first-highest rule as EndGame(Animator); unassigned fields are skipped.
	/// </summary>
	public void UpdateCheatUI()
	{
		foreach (var e in Endings)
		{
			int max = 0;
			int maxI = 0;
			for (int i = 0; i < e.Values.Count; ++i)
			{
				if (e.Values[i].Value > max)
				{
					max = e.Values[i].Value;
					maxI = i;
				}
			}
			switch(e.Name){
			case "State":
				if(StateText != null){

					StateText.text = maxI.ToString();
				}
				break;
			case "War":
				if(WarText != null){
					WarText.text = maxI.ToString();
				}
				break;
			case "Family":
				if(FamilyText != null){
					FamilyText.text = maxI.ToString();
				}
				break;
			default:
				break;
			}

		}
	}
}
