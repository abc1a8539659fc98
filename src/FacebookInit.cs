/*
 * Initializes the Facebook SDK on Start, with the en_US locale.
 */
using UnityEngine;

public sealed class FacebookInit : MonoBehaviour
{
	public FacebookInit()
	{
		return;
	}

	private void Start()
	{
		Facebook.Unity.FB.Init("YOUR_FACEBOOK_APP_ID", null, true, true, true, false, true, null, "en_US", null, null);
		return;
	}
}
