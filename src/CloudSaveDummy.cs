/*
 * Fallback used when Google Play isn't the active platform: every save and load fails at once
 * through the callback, and IsEnabled reports false.
 */
using UnityEngine;

public class CloudSaveDummy : CloudSave
{
	public CloudSaveDummy( ICloudSaveCallback callback ) : base(callback) {}

	protected override void DoSave(string savename, byte[] data)
	{
		UnityEngine.Debug.LogWarning("CloudSave not implemented");
		OnSaveComplete(savename, false);
	}

	protected override void DoLoad(string savename)
	{
		UnityEngine.Debug.LogWarning("CloudSave not implemented");
		OnLoadComplete(savename, false, null);
	}

	public override bool IsEnabled()
	{
		return false;
	}
}
