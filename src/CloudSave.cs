/*
 * Base for cloud save back ends. Save and Load log, then pass to the subclass's DoSave and DoLoad.
 * Each subclass reports the outcome by calling OnSaveComplete or OnLoadComplete, which forward to
 * the callback given at construction, if there is one. A subclass may complete at once or later.
 */
using UnityEngine;

public abstract class CloudSave
{
	protected const string logPrefix = "CloudSave: ";

	public interface ICloudSaveCallback
	{
		void OnSaveComplete(string savename, bool success);
		void OnLoadComplete(string savename, bool success, byte[] data);
	}

	ICloudSaveCallback m_Callback;

	#region Public abstract functions
	public abstract bool IsEnabled();
	#endregion // Public abstract functions

	#region Abstract functions
	protected abstract void DoSave(string savename, byte[] data);
	protected abstract void DoLoad(string savename);
	#endregion // Abstract functions

	#region Public functions
	public CloudSave(ICloudSaveCallback callback)
	{
		m_Callback = callback;
	}
	#endregion Public functions

	#region Load functions

	public void Load(string savename)
	{
		UnityEngine.Debug.Log("CloudSave: Loading game progress from the cloud.");

		DoLoad(savename);
	}

	protected void OnLoadComplete(string savename, bool success, byte[] data)
	{
		// Logs a length of 0 for null data, but the data goes to the callback unchanged.
		UnityEngine.Debug.Log("CloudSave: Load complete. Success = " + success + ", lenght = " + (data == null ? 0 : data.Length));
		if(m_Callback != null)
			m_Callback.OnLoadComplete(savename, success, data);
	}
	#endregion // Load functions

	#region Save functions

	//
	// save functions
	//
	public void Save(string savename, byte[] data)
	{
		// Reads data.Length, so data must not be null here.
		UnityEngine.Debug.Log("CloudSave: Saving progress to the cloud. Savename '" + savename + "', data length = " + data.Length);
		DoSave(savename, data);
	}

	protected void OnSaveComplete(string savename, bool success)
	{
		UnityEngine.Debug.Log("CloudSave: Save '" + savename + "' complete. Success = " + success);
		if(m_Callback != null)
			m_Callback.OnSaveComplete(savename, success);
	}

	#endregion // Save functions
}
