/*
 * Keeps one social manager for the whole game, created on first use. CreateInstance builds a
 * SocialManagerAndroidGPlay once, stores it in m_Instance and calls Init, which calls Login only
 * when NeedAutologin returns true. Callers reach it through instance. The base class only logs: it
 * reports itself as authenticated but not enabled, and its virtual members are the points a
 * subclass overrides.
 */
using UnityEngine;
using System;

public class SocialManager
{
	protected const string logPrefix = "SocialManager: ";

	public Action<bool> onAuthentication;

	private static SocialManager m_Instance;

	public SocialManager()
	{
	}
	public static void CreateInstance()
	{
		if(m_Instance == null)
		{
			m_Instance = new SocialManagerAndroidGPlay();
			if(null == m_Instance)
			{
				m_Instance = new SocialManager();
			}
			m_Instance.Init();
		}
	}
	#region Singlton
	static public SocialManager instance
	{
		get
		{ 
			if(m_Instance == null)
			{
				CreateInstance();
			}
			return m_Instance;
		}
	}
	#endregion
	#region Common 

	protected virtual void Init()
	{
		Debug.Log(logPrefix + "Init()");
		if(NeedAutologin())
		{
			Login();
		}
	}

	public virtual void Login()
	{
		Debug.Log(logPrefix + "Login()");
	}

	public virtual bool IsAuthentificated()
	{
		return true;
	}

	/// <summary>
	/// Passes 100 as the progress to the virtual two-argument overload, so a subclass override of
	/// that overload also handles this call.
	/// </summary>
	public void ReportAchievement(string _id)
	{
		Debug.Log(logPrefix + "ReportAchievement("+ _id + ")");
		ReportAchievement(_id, 100.0f);
	}

	public virtual void ShowAchievements()
	{
	}
	#endregion 

	#region GameSpecific 
	public virtual void ReportAchievement(string _id, float _progress)
	{
		Debug.Log(logPrefix + "ReportAchievement("+ _id + "," + _progress +")");
	}

	public virtual bool IsEnabled()
	{
		return false;
	}
	
	public virtual string GetRateAppUrl()
	{
		return string.Empty;
	}

	protected virtual string GetPlatformAchievementId(string game_id)
	{
		return null;
	}
	
	protected virtual bool NeedAutologin()
	{
		return false;
	}
	#endregion
}
