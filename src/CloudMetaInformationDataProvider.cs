/*
 * Keeps a per-install GUID in user settings under "cloud_save_uid", plus a save time, and turns
 * the pair into bytes for the cloud and back. The GUID is fixed at construction. The caller sets
 * the time before GetDataForCloud, and applies cloud bytes with ApplyDataFromCloud before asking
 * HasConflict or GetLoadedSaveTime, which read only the last applied cloud copy.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class CloudMetaInformationDataProvider : ICloudSaveDataProvider
{        
	[Serializable]
	private struct Data
	{
		public Guid m_Guid;
		public DateTime m_Time;
	}

	private Data m_CurrentData;
	private Data m_LoadedData;

	public CloudMetaInformationDataProvider()
	{
		LoadGuid();
	}

	public byte[] GetDataForCloud()
	{
		UnityEngine.Debug.Log("CloudSave MetaInfo Save guid: " + m_CurrentData.m_Guid + ", date: " + m_CurrentData.m_Time);

		BinaryFormatter binaryFormatter = new BinaryFormatter();
		using (MemoryStream ms = new MemoryStream())
		{
			binaryFormatter.Serialize(ms, m_CurrentData);
			return ms.ToArray();
		}
	}

	public void ApplyDataFromCloud(byte[] data)
	{
		using (MemoryStream ms = new MemoryStream(data))
		{
			BinaryFormatter binaryFormatter =  new BinaryFormatter();
			m_LoadedData = (Data)binaryFormatter.Deserialize(ms);
			UnityEngine.Debug.Log("CloudSave MetaInfo load guid: " + m_LoadedData.m_Guid + ", date: " + m_LoadedData.m_Time);
		}
	}

	public bool HasConflict()
	{
		// A GUID that differs from this install's means another install wrote the cloud copy last.
		return m_CurrentData.m_Guid != m_LoadedData.m_Guid;
	}

	public void SetSaveTime(DateTime time)
	{
		m_CurrentData.m_Time = time;
	}

	public DateTime GetLoadedSaveTime()
	{
		return m_LoadedData.m_Time;
	}

	/// <summary>
	/// Tries the in-memory settings first and reloads them from storage only on a miss. Only if
	/// both miss does it create a new GUID and save it. A stored string that is not in GUID format
	/// makes the Guid constructor throw.
	/// </summary>
	private void LoadGuid()
	{
		string guid = SaveLoadManager.UserSettings.GetValue<string>("cloud_save_uid", null);

		if (guid == null)
		{
			SaveLoadManager.UserSettings.Load();
			guid = SaveLoadManager.UserSettings.GetValue<string>("cloud_save_uid", null);
		}

		if (guid == null)
		{
			m_CurrentData.m_Guid = Guid.NewGuid();
			SaveLoadManager.UserSettings.SetValue<string>("cloud_save_uid", m_CurrentData.m_Guid.ToString());
			SaveLoadManager.UserSettings.Save();

			UnityEngine.Debug.Log("CloudSave MetaInfo generate new guid: " + m_CurrentData.m_Guid);
		}
		else
		{
			m_CurrentData.m_Guid = new Guid(guid);
			UnityEngine.Debug.Log("CloudSave MetaInfo load guid: " + m_CurrentData.m_Guid);
		}

		// Stays at the earliest possible time until SetSaveTime gives the real one.
		m_CurrentData.m_Time = DateTime.MinValue;
	}
}
