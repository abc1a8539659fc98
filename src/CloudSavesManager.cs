/*
 * Singleton that syncs local saves with the cloud through two named cloud files, a small meta file
 * and the data file. Check and Load fetch the meta first. ProcessMetaLoaded then compares GUIDs
 * and times and either downloads the data, uploads local saves, or stops. An upload writes the
 * data and writes the meta only after the data write succeeds. m_InProgress blocks overlapping
 * runs and is cleared on each end path.
 */
using UnityEngine;
using System;

using System.Threading;

public class CloudSavesManager : CloudSave.ICloudSaveCallback
{
	public delegate void CloudSaveLoaded();
	public delegate void CloudSaveSaved(bool success);

	public static event CloudSaveLoaded OnCloudSaveLoaded;
	public static event CloudSaveSaved OnCloudSaveSaved;
	
	protected const string logPrefix = "CloudSavesManager: ";
	private const string DataSaveName = "DataCloudSave";
	private const string MetaInfoSaveName = "MetaInfoCloudSave";

	static CloudSavesManager m_Instance;
	
	CloudSave m_CloudSave;

	CloudSaveDataProvider m_DataProvider;
	CloudMetaInformationDataProvider m_MetaInfoDataProvider;

	/// <summary>
	/// True during Check only: a fetched meta may then lead to an upload, while Load only ever
	/// downloads.
	/// </summary>
	bool m_DoSaveIfLocalNewer = false;
	/// <summary>
	/// Set when a download starts, so that after the data is applied the meta is rewritten with
	/// this install's GUID and latest local save time.
	/// </summary>
	bool m_SaveMetaInformationAfterLoad = false;

	bool m_InProgress = false;
	
	private CloudSavesManager()
	{
		// If the Google Play platform isn't active when the singleton is first made, the dummy
		// back end is kept for the rest of the run.
		if (Social.Active is GooglePlayGames.PlayGamesPlatform)
			m_CloudSave = new CloudSaveAndroid(this);
		if (m_CloudSave == null)
			m_CloudSave = new CloudSaveDummy(this);

		m_DataProvider = new CloudSaveDataProvider();
		m_MetaInfoDataProvider = new CloudMetaInformationDataProvider();
	}
	
	public static CloudSavesManager instance
	{ 
		get
		{
			if (m_Instance == null)
				m_Instance = new CloudSavesManager();
			
			return m_Instance;
		}
	}

	#region Public functions

	public void Save()
	{
		if (m_InProgress)
		{
			UnityEngine.Debug.Log(logPrefix + "Save not started. Operation already in progress");
			// A busy manager still answers Save with a failed event.
			if (OnCloudSaveSaved != null)
				OnCloudSaveSaved(false);
			return;
		}

		UnityEngine.Debug.Log(logPrefix + "Start Save");
		SaveData();
	}

	public void Load()
	{
		if (m_InProgress)
		{
			UnityEngine.Debug.Log(logPrefix + "Load not started. Operation already in progress");
			return;
		}

		UnityEngine.Debug.Log(logPrefix + "Start Load");
		m_InProgress = true;
		m_DoSaveIfLocalNewer = false;
		m_CloudSave.Load(MetaInfoSaveName);
	}

	public void Check()
	{
		if (m_InProgress)
		{
			UnityEngine.Debug.Log(logPrefix + "Check not started. Operation already in progress");
			return;
		}

		UnityEngine.Debug.Log(logPrefix + "Start Check");
		m_InProgress = true;
		m_DoSaveIfLocalNewer = true;
		m_CloudSave.Load(MetaInfoSaveName);
	}

	#endregion // Public functions

	#region Callbacks

	public void OnSaveComplete(string savename, bool success)
	{
		if (success)
		{
			switch (savename)
			{
			case DataSaveName:
				// The data is uploaded; now upload the meta with the latest local save time.
				SaveMeta();
				break;

			case MetaInfoSaveName:
				UnityEngine.Debug.Log("CloudSavesManager: Save complete");
				m_InProgress = false;

				if(OnCloudSaveSaved != null)
					OnCloudSaveSaved(success);

				break;

			default:
				UnityEngine.Debug.LogError("Not implemented savename: " + savename);
				m_InProgress = false;
				break;
			}
		}
		else
		{
			m_InProgress = false;

			if (OnCloudSaveSaved != null)
				OnCloudSaveSaved(success);
		}
	}

	public bool IsEnabled()
	{
		return m_CloudSave.IsEnabled();
	}

	public void OnLoadComplete(string savename, bool success, byte[] data)
	{
		if (success)
		{
			switch (savename)
			{
			case DataSaveName:
				if (data != null && data.Length != 0)
				{
					try
					{
						m_DataProvider.ApplyDataFromCloud(data);
					}
					catch (Exception e)
					{
						// A failed apply clears the busy flag but raises no loaded event and
						// leaves the meta unchanged.
						UnityEngine.Debug.LogException(e);
						m_InProgress = false;
						break;
					}

					if (OnCloudSaveLoaded != null)
						OnCloudSaveLoaded();

					if (m_SaveMetaInformationAfterLoad)
					{
						m_SaveMetaInformationAfterLoad = false;
						SaveMeta();
					}
					else
					{
						m_InProgress = false;
					}

					UnityEngine.Debug.Log("CloudSavesManager: Load data complete");
				}
				else
				{
					UnityEngine.Debug.LogError("Save data is Null");
					m_InProgress = false;
				}

				break;

			case MetaInfoSaveName:
				ProcessMetaLoaded(data);
				break;

			default:
				UnityEngine.Debug.LogError("Not implemented savename: " + savename);
				m_InProgress = false;
				break;
			}
		}
		else
		{
			m_InProgress = false;
		}
	}
	#endregion // Callbacks

	void SaveData()
	{
		m_InProgress = true;
		// Reading and compressing saves runs off the main thread; the result is handed back to the
		// game thread below.
		Thread thread = new Thread(SaveDataThread);
		thread.Start();
	}

	void SaveDataThread()
	{
		byte[] data = null;
		try
		{
			data = m_DataProvider.GetDataForCloud();
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}

		// Only the saves are read here: the save and its answers go on the game thread.
		GooglePlayGames.OurUtils.PlayGamesHelperObject.RunOnGameThread(() =>
		{
			if (data != null)
				m_CloudSave.Save(DataSaveName, data);
			else
			{
				m_InProgress = false;
				if (OnCloudSaveSaved != null)
					OnCloudSaveSaved(false);
			}
		});
	}

	void SaveMeta()
	{
		m_MetaInfoDataProvider.SetSaveTime(GetLastSaveTime());
		m_CloudSave.Save(MetaInfoSaveName, m_MetaInfoDataProvider.GetDataForCloud());
	}

	DateTime GetLastSaveTime()
	{
		DateTime lastSaveTime = DateTime.MinValue;

		SaveLoadData[] saves = SaveLoadManager.GetAllChaptersSaves();
		foreach (SaveLoadData save in saves)
			lastSaveTime = lastSaveTime > save.date ? lastSaveTime : save.date;

		return lastSaveTime;
	}

	void ProcessMetaLoaded(byte[] data)
	{
		// Cleared first because SaveData and the data load set it again when they start.
		m_InProgress = false;
		if (data == null || data.Length == 0)
		{
			// There is no cloud meta yet, so a Check uploads the local saves.
			if (m_DoSaveIfLocalNewer)
				SaveData();
			return;
		}

		m_MetaInfoDataProvider.ApplyDataFromCloud(data);

		if (m_MetaInfoDataProvider.HasConflict())
		{
			UnityEngine.Debug.Log("CloudSavesManager: Load meta complete with conflict");
			// With another install's GUID, equal times count as local newer. For example, local
			// 10:00 and cloud 10:00 keeps local, and a Check uploads it, while cloud 10:05
			// downloads.
			bool saveLocalIsNewer = GetLastSaveTime() >= m_MetaInfoDataProvider.GetLoadedSaveTime();

			if (saveLocalIsNewer)
			{
				if (m_DoSaveIfLocalNewer)
					SaveData();
			}
			else
			{
				UnityEngine.Debug.Log("CloudSavesManager: Start load data from cloud");
				m_InProgress = true;
				m_SaveMetaInformationAfterLoad = true;
				m_CloudSave.Load(DataSaveName);
			}
		}
		else
		{
			UnityEngine.Debug.Log("CloudSavesManager: Load meta complete without conflict");

			if (m_DoSaveIfLocalNewer)
			{
				DateTime localDate = GetLastSaveTime();
				// With the same GUID, only a strictly later local save is uploaded, so equal times
				// do nothing.
				bool saveLocalIsNewer = localDate > m_MetaInfoDataProvider.GetLoadedSaveTime();

				if (saveLocalIsNewer)
				{
					UnityEngine.Debug.Log("CloudSavesManager: Local save is newer, start saving...");
					SaveData();
				}
			}
		}
	}
}
