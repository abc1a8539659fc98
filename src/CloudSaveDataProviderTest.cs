/*
 * Test provider that sends an ASCII marker with a random number from 0 to 999. It only logs
 * incoming data as ASCII and never touches saves.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Helpers;

public class CloudSaveDataProviderTest : ICloudSaveDataProvider
{
	public byte[] GetDataForCloud()
	{
		byte[] data = System.Text.Encoding.ASCII.GetBytes("[[[TEST SAVE: "+new System.Random().Next(0, 1000)+" ]]]");
		UnityEngine.Debug.Log("Ololo data for cloud:  " + System.Text.Encoding.ASCII.GetString(data));
		return data;
	}

	public void ApplyDataFromCloud(byte[] data)
	{
		if (data != null && data.Length > 0)
		{
			UnityEngine.Debug.Log("Ololo SaveLoaded, data = " + System.Text.Encoding.ASCII.GetString(data));
		}
	}
}
