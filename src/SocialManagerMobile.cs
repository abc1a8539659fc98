/*
 * Connects the manager's hooks to Unity's Social API. Login authenticates the local user and
 * passes the result to onAuthentication. ReportAchievement turns the game id into a platform id
 * with GetPlatformAchievementId before it sends progress. If the user is not authenticated,
 * reporting does not try to log in again; it raises onAuthentication with false so listeners can
 * react.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialManagerMobile : SocialManager
{
	public SocialManagerMobile()
	{
	}

	public override void ShowAchievements()
	{
		if(Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
		}
		else
		{
			Debug.LogError(logPrefix + "login to show achievements");
		}
	}
	
	public override void ReportAchievement(string _id, float _progress)
	{
		// The mapped id, not the game id, is what the base call logs and what is sent to the
		// platform.
		string platform_id = GetPlatformAchievementId(_id);
		base.ReportAchievement (platform_id, _progress);
		if(Social.localUser.authenticated)
		{
			Social.ReportProgress(platform_id, _progress, success => 
			                      {
	   				if(success)
					{
						Debug.Log(logPrefix + "Achievement " + platform_id + " reported with progress: " + _progress + "%" );
					}
					else
					{
						Debug.LogError(logPrefix + "Achievement " + platform_id + " is not reported");
					}
				});
		}
		else
		{
			if(null != onAuthentication)
				onAuthentication(false);
			Debug.LogError(logPrefix + "Could not report achievement " + platform_id + " user is not authenticated");
		}
	}

	public override bool IsAuthentificated()
	{
		return Social.localUser.authenticated;
	}
	
	public override bool IsEnabled()
	{
		return true;
	}

	public override void Login()
	{
		base.Login ();
		// A user who is already authenticated skips the request, so onAuthentication fires only
		// when a request is actually made.
		if(!Social.localUser.authenticated)
		{
			Social.localUser.Authenticate(success =>
			                               {
				if (null != onAuthentication)
					onAuthentication(success);
				if (success) {
					Debug.Log(logPrefix + "onProcessAuthentication: " + success);
				}
				else
				{
					Debug.LogError(logPrefix + "Login Failed");
				}
			});
		}
	}
}
