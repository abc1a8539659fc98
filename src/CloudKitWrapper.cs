using UnityEngine;
using System.Runtime.InteropServices;


public class CloudKitWrapper : MonoBehaviour 
{

	#if UNITY_IOS
	
	[DllImport ("__Internal")]
	private static extern void cloudKitInit(string defaultRecordTypeId );
	
	//ASSETS INTERFACE
	[DllImport ("__Internal")]
	private static extern void saveAssetToCloudKit(string dataTypeId, string recordId, string assetPath, string callback);
	
	[DllImport ("__Internal")]
	private static extern void fetchAssetFromCloudKit(string recordId, string callback);
	
	[DllImport ("__Internal")]
	private static extern void getAllAssetFromCloudKit(string dataTypeId, string callback);
	
	
	//DATA INTERFACE
	[DllImport ("__Internal")]
	private static extern void saveDataToCloudKit(string dataTypeId, string recordId, string data, string callback);
	
	[DllImport ("__Internal")]
	private static extern void fetchDataFromCloudKit(string recordId, string callback);
	
	[DllImport ("__Internal")]
	private static extern void getAllDataFromCloudKit(string dataTypeId, string callback);
	
	//TYPES
	[DllImport ("__Internal")]
	private static extern void deleteType(string typeId, string callback);
	
	//MISC
	[DllImport ("__Internal")]
	private static extern void saveLogToiOS(string log);

	#endif

	public static void LogToiOS(string logString, string stackTrace, LogType type)
	{
#if UNITY_IOS

		saveLogToiOS(logString);

#endif
	}



	public static bool IsStringNullOrEmpty(string _str)
	{
		return (_str == null || _str.Length == 0);
	}


	#region ASSET CLOUD INTERFACE

	public static void saveAssetToCloud(string _recordTypeId, string _recordId, string _assetPath)
	{

		if (IsStringNullOrEmpty (_recordTypeId)) 
		{
			Debug.LogError("_recordTypeId null or is empty, do not pass NULL or Empty parameter");
		}
		if (IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}

		if (IsStringNullOrEmpty (_assetPath)) 
		{
			Debug.LogError("_assetPath is null or empty, do not pass NULL or Empty parameter");
		}	

		#if UNITY_IOS
		saveAssetToCloudKit (_recordTypeId, _recordId, _assetPath, "AssetCreateCallback");
		#endif

		
	}

	public static void fetchAssetFromCloud(string _recordId)
	{

		if (IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}	
		#if UNITY_IOS
		fetchAssetFromCloudKit (_recordId, "AssetFetchCallback");
		#endif

	}

	
	public static void getAllAssetsFromCloud(string _recordTypeId)
	{

		if (IsStringNullOrEmpty (_recordTypeId)) 
		{
			Debug.LogError("_recordTypeId null or is empty, do not pass NULL or Empty parameter");
		}	

		#if UNITY_IOS
		getAllAssetFromCloudKit (_recordTypeId, "AssetQueryCallback");
		#endif
	}
	#endregion
	
	#region DATA CLOUD INTERFACE
	public static void saveDataToCloud(string _recordTypeId, string _recordId, string _data)
	{

		if (IsStringNullOrEmpty (_recordTypeId)) 
		{
			Debug.LogError("_recordTypeId null or is empty, do not pass NULL or Empty parameter");
		}
		if (IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}

		if (IsStringNullOrEmpty (_data)) 
		{
			Debug.LogError("_data is null or empty, do not pass NULL or Empty parameter");
		}	

		#if UNITY_IOS
		saveDataToCloudKit (_recordTypeId, _recordId, _data, "AssetCreateCallback");
		#endif
		
		
	}
	
	public static void fetchDataFromCloud(string _recordId)
	{

		if (IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}	

		#if UNITY_IOS
		fetchDataFromCloudKit (_recordId, "DataFetchCallback");
		#endif
	}
	
	public static void getAllDataFromCloud(string _recordTypeId)
	{
		
		if (IsStringNullOrEmpty (_recordTypeId)) 
		{
			Debug.LogError("_recordTypeId null or is empty, do not pass NULL or Empty parameter");
		}	

		#if UNITY_IOS
		getAllDataFromCloudKit (_recordTypeId, "DataQueryCallback");
		#endif
	}
	#endregion

}
