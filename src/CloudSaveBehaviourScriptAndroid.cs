/*
 * Polls sign-in each frame and runs one cloud check per sign-in; losing sign-in rearms it.
 */
using UnityEngine;

public class CloudSaveBehaviourScriptAndroid : MonoBehaviour
{
	bool NeedCheck = true;

	void Update ()
	{
		if(CloudSaveAndroid.Authenticated)
		{
			if(NeedCheck)
			{
				NeedCheck = false;
				CloudSavesManager.instance.Check();
			}
		}
		else
			NeedCheck = true;
	}
}
