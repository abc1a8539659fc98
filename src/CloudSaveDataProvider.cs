/*
 * Packs every chapter save into one cloud blob and unpacks it back onto disk. Each save file is
 * deflated and paired with its meta, and the list is binary-serialized. Applying reverses this
 * after deleting every local save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Helpers;

public class CloudSaveDataProvider : ICloudSaveDataProvider
{
	[Serializable]
	private struct Data
	{
		public object[] Meta;
		public byte[] SaveData;
		public Data(object[] meta, byte[] save)
		{
			Meta = meta;
			SaveData = save;
		}
	}
			
	public byte[] GetDataForCloud()
	{
		SaveLoadData[] array = SaveLoadManager.GetAllChaptersSaves();
		
		// No saves yields null, which the manager reports as a failed save.
		if(array.Length == 0)
			return null;
		
		List<Data> dataList = new List<Data>();
		
		foreach(var s in array) 
		{					
			byte[] fileData = File.ReadAllBytes(s.file);
			byte[] data = CompressHelper.DeflateBuffer(fileData);	
			
			dataList.Add ( new Data ( s.GetMeta(), data) );
		}

		using (MemoryStream ms = new MemoryStream())
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(ms, dataList);
			return ms.ToArray();
		}
	}

	public void ApplyDataFromCloud(byte[] data)
	{
		List<Data> dataList = new List<Data>();

		// Deserialize, before the local saves go: data that is not a saves list throws and leaves them
		using (MemoryStream ms = new MemoryStream(data))
		{
			BinaryFormatter bf = new BinaryFormatter();
			dataList = (List<Data>)bf.Deserialize(ms);
		}
		
		SaveLoadManager.RemoveAllSaves();
		
		foreach(var d in dataList) 
		{
			// The meta alone rebuilds the save record, which supplies the paths for the meta file
			// and the data file.
			SaveLoadData save = new SaveLoadData(d.Meta);
			UnityEngine.Debug.Log("CloudSave DataProvider: Process file from cloud: " + save.GetDebugString());
			
			var bf = new BinaryFormatter();
			// The meta file is written first, then the inflated save data; an exception part way
			// leaves the local saves only partly restored.
			using (FileStream file = File.Create(save.path))
				bf.Serialize(file, d.Meta);
			
			UnityEngine.Debug.Log("CloudSave DataProvider: Creating SaveFile");
			using (FileStream file = File.Create(save.file))
			{
				var byteData = CompressHelper.InflateBuffer(d.SaveData);
				UnityEngine.Debug.Log("CloudSave DataProvider: File decompressed");
				file.Write(byteData, 0, byteData.Length);
			}
		}
	}
}
