/*
 * Starts AppsFlyer on Start, then sets its app ID from the bundle identifier.
 */
using UnityEngine;

public sealed class AppsFlyerInit : MonoBehaviour
{
	public AppsFlyerInit()
	{
		return;
	}

	private void Start()
	{
		AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID(Application.bundleIdentifier);
		return;
	}
}
