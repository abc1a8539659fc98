/*
 * Android social managers. The first maps game achievement ids to Google Play ids and turns
 * autologin on. The second also configures and activates Google Play Games with saved games
 * enabled, and builds the store rating URI. Init chains down the hierarchy: the Google Play one
 * activates the platform, then the achievement map is filled, then the shared mobile Init runs.
 */
using System.Collections.Generic;
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

public class SocialManagerAndroid : SocialManagerMobile
{
	/// <summary>
	/// Maps game id to Google Play id; Init fills it once.
	/// </summary>
	private Dictionary<string, string> Achievements = new Dictionary<string, string>();

	#region Public functions

	public SocialManagerAndroid() : base() { }

	protected override void Init()
	{
		// Filled before the base Init runs, so ids resolve from that point on.
		InitAchievements();

		base.Init();
	}

	#endregion // Public functions

	#region Protected functions

	/// <summary>
	/// Unknown ids don't throw: "bonus" gives "invalid game id [bonus]", which is returned as the
	/// id.
	/// </summary>
	protected override string GetPlatformAchievementId(string game_id)
	{
		string value;
		if (!Achievements.TryGetValue(game_id, out value))
			value = "invalid game id [" + game_id + "]";

		return value;
	}

	#endregion // Protected functions

	#region Private functions

	/// <summary>
	/// Dictionary.Add throws on a repeated key, so each game id may appear only once and this must
	/// run only once per instance.
	/// </summary>
	private void InitAchievements()
	{
		Achievements.Add("trophy_1",       "YOUR_ACHIEVEMENT_ID_TROPHY_1");
		Achievements.Add("trophy_2",       "YOUR_ACHIEVEMENT_ID_TROPHY_2");
		Achievements.Add("trophy_3",       "YOUR_ACHIEVEMENT_ID_TROPHY_3");
		Achievements.Add("trophy_4",       "YOUR_ACHIEVEMENT_ID_TROPHY_4");
		Achievements.Add("trophy_5",       "YOUR_ACHIEVEMENT_ID_TROPHY_5");
		Achievements.Add("trophy_6",       "YOUR_ACHIEVEMENT_ID_TROPHY_6");
		Achievements.Add("trophy_7",       "YOUR_ACHIEVEMENT_ID_TROPHY_7");
		Achievements.Add("trophy_8",       "YOUR_ACHIEVEMENT_ID_TROPHY_8");
		Achievements.Add("trophy_9",       "YOUR_ACHIEVEMENT_ID_TROPHY_9");
		Achievements.Add("trophy_10",      "YOUR_ACHIEVEMENT_ID_TROPHY_10");
		Achievements.Add("trophy_11",      "YOUR_ACHIEVEMENT_ID_TROPHY_11");
		Achievements.Add("trophy_12",      "YOUR_ACHIEVEMENT_ID_TROPHY_12");
		Achievements.Add("trophy_13",      "YOUR_ACHIEVEMENT_ID_TROPHY_13");
		Achievements.Add("trophy_14",      "YOUR_ACHIEVEMENT_ID_TROPHY_14");
		Achievements.Add("trophy_15",      "YOUR_ACHIEVEMENT_ID_TROPHY_15");
		Achievements.Add("trophy_16",      "YOUR_ACHIEVEMENT_ID_TROPHY_16");
		Achievements.Add("trophy_17",      "YOUR_ACHIEVEMENT_ID_TROPHY_17");
		// Some trophies have easy variants, each with its own key and platform id.
		Achievements.Add("easy_trophy_17", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_17");
		Achievements.Add("trophy_18",      "YOUR_ACHIEVEMENT_ID_TROPHY_18");
		Achievements.Add("easy_trophy_18", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_18");
		Achievements.Add("trophy_19",      "YOUR_ACHIEVEMENT_ID_TROPHY_19");
		Achievements.Add("easy_trophy_19", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_19");
		Achievements.Add("trophy_20",      "YOUR_ACHIEVEMENT_ID_TROPHY_20");
		Achievements.Add("easy_trophy_20", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_20");
		Achievements.Add("trophy_21",      "YOUR_ACHIEVEMENT_ID_TROPHY_21");
		Achievements.Add("easy_trophy_21", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_21");
		Achievements.Add("trophy_22",      "YOUR_ACHIEVEMENT_ID_TROPHY_22");
		Achievements.Add("trophy_23",      "YOUR_ACHIEVEMENT_ID_TROPHY_23");
		Achievements.Add("easy_trophy_23", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_23");
		Achievements.Add("trophy_24",      "YOUR_ACHIEVEMENT_ID_TROPHY_24");
		Achievements.Add("easy_trophy_24", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_24");
		Achievements.Add("trophy_25",      "YOUR_ACHIEVEMENT_ID_TROPHY_25");
		Achievements.Add("easy_trophy_25", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_25");
		Achievements.Add("trophy_26",      "YOUR_ACHIEVEMENT_ID_TROPHY_26");
		Achievements.Add("trophy_27",      "YOUR_ACHIEVEMENT_ID_TROPHY_27");
		Achievements.Add("easy_trophy_27", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_27");
		Achievements.Add("trophy_28",      "YOUR_ACHIEVEMENT_ID_TROPHY_28");
		Achievements.Add("easy_trophy_28", "YOUR_ACHIEVEMENT_ID_EASY_TROPHY_28");
		Achievements.Add("dlc_trophy_1",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_1");
		Achievements.Add("dlc_trophy_2",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_2");
		Achievements.Add("dlc_trophy_3",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_3");
		Achievements.Add("dlc_trophy_4",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_4");
		Achievements.Add("dlc_easy_trophy_5",   "YOUR_ACHIEVEMENT_ID_DLC_EASY_TROPHY_5");
		Achievements.Add("dlc_trophy_5",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_5");
		Achievements.Add("dlc_easy_trophy_6",   "YOUR_ACHIEVEMENT_ID_DLC_EASY_TROPHY_6");
		Achievements.Add("dlc_trophy_6",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_6");
		Achievements.Add("dlc_trophy_7",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_7");
		Achievements.Add("dlc_trophy_8",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_8");
		Achievements.Add("dlc_trophy_9",   "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_9");
		Achievements.Add("dlc_trophy_10",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_10");
		Achievements.Add("dlc_trophy_11",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_11");
		Achievements.Add("dlc_trophy_12",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_12");
		Achievements.Add("dlc_trophy_13",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_13");
		Achievements.Add("dlc_trophy_14",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_14");
		Achievements.Add("dlc_trophy_15",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_15");
		Achievements.Add("dlc_trophy_16",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_16");
		Achievements.Add("dlc_trophy_17",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_17");
		Achievements.Add("dlc_trophy_18",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_18");
		Achievements.Add("dlc_trophy_19",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_19");
		Achievements.Add("dlc_trophy_20",  "YOUR_ACHIEVEMENT_ID_DLC_TROPHY_20");
	}

	/// <summary>
	/// Answers the autologin question with true on this platform.
	/// </summary>
	protected override bool NeedAutologin()
	{
		return true;
	}

	#endregion // Private functions
}

/// <summary>
/// Google Play variant of the Android manager; it adds platform activation to Init and supplies the
/// rating URI.
/// </summary>
public class SocialManagerAndroidGPlay : SocialManagerAndroid
{
	private Dictionary<string, string> Achievements = new Dictionary<string, string>();

	protected override void Init()
	{
		// recommended for debugging:  
		if(UnityEngine.Debug.isDebugBuild)
			PlayGamesPlatform.DebugLogEnabled = true;

		// Activate the Google Play Games platform  
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().
			EnableSavedGames().
			Build();

		// The configuration must be set before Activate. Activate makes this platform
		// Social.Active, which the cloud save manager's constructor check and the Android back
		// end's casts rely on.
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();

		// Runs after activation, so the achievement map and the mobile Init see the Google Play
		// platform already active.
		base.Init();
	}

	public override string GetRateAppUrl()
	{
		// Opens this app's Play Store page through the market URI scheme, using the bundle
		// identifier.
		return "market://details?id=" + Application.bundleIdentifier;
	}
}
