/*
 * Shows a login button while signed out and the achievements button while signed in, polling the
 * social manager each frame. The whole object is hidden when social features are disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialLoginButton : MonoBehaviour
{
	public GameObject m_LoginButton;

	public GameObject m_AchievementButtonIos;
	public GameObject m_AchievementButtonAndroid;

	bool m_IsAuthentificated;

	GameObject AchievementButton
	{
		get
		{
			// Always the Android button, whichever platform runs.
			return m_AchievementButtonAndroid;
		}
	}

	void Awake()
	{
	 	// The instance must exist before Init reads it.
	 	SocialManager.CreateInstance();
	 	Init();
	}

	void Init()
	{
		if (!SocialManager.instance.IsEnabled())
		{
			gameObject.SetActive(false);
			return;
		}

		SwitchButton(SocialManager.instance.IsAuthentificated());

		m_LoginButton.GetComponent<Button>().onClick.AddListener(() => SocialManager.instance.Login());
		AchievementButton.GetComponent<Button>().onClick.AddListener(() => SocialManager.instance.ShowAchievements());
	}

	void OnAuthentication(bool _success)
	{
		SwitchButton(_success);
	}

	void SwitchButton(bool _isLogged)
	{
		m_LoginButton.SetActive(!_isLogged);
		AchievementButton.SetActive(_isLogged);
		m_IsAuthentificated = _isLogged;
	}

	public void Update()
	{
		// Flips only when the cached state differs, so each sign-in change is applied once.
		if (m_IsAuthentificated != SocialManager.instance.IsAuthentificated())
			SwitchButton(!m_IsAuthentificated);
	}
}
