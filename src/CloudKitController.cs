/*
 * Singleton controller that sends data and asset save, fetch and query requests to
 * CloudKitWrapper, using its configured record type ids. It turns the string replies into C#
 * Action callbacks. The replies reach the private callback methods by name, because the wrapper
 * passes those names as strings to the native calls. Asset replies arrive as "recordId\npath" and
 * are split before the public actions run. Awake also hooks Unity's log messages into
 * CloudKitWrapper.LogToiOS for as long as the component lives.
 */
using System;
using UnityEngine;

public class CloudKitController : MonoBehaviour 
{

	
	/// <summary>
	/// The one live controller; it is set in Awake and cleared in OnDestroy.
	/// </summary>
	public static CloudKitController instance = null;
	/// <summary>
	/// Receives (recordId, assetPath) after AssetFetchCallback splits the native reply.
	/// </summary>
	public Action<string,string> assetFetchCallback;
	public Action<string> dataFetchCallback;
	/// <summary>
	/// Receives (recordId, assetPath) in the same format, once per AssetQueryCallback message.
	/// </summary>
	public Action<string,string> assetQueryCallback;
	public Action<string> dataQueryCallback;

	/// <summary>
	/// Receives (name, success) from the CreateAssetCallbackSuccess and CreateAssetCallbackFailure
	/// pair.
	/// </summary>
	public Action<string,bool> assetCreateCallback;
	/// <summary>
	/// Receives (name, success), and SaveData and SaveAsset also fire it with false when there is
	/// no network.
	/// </summary>
	public Action<string,bool> assetUpdateCallback;

	/// <summary>
	/// Record type passed with SaveData and GetAllData; the asset id below plays the same role for
	/// SaveAsset and GetAllAssets.
	/// </summary>
	public string dataRecordTypeId = "defaultDataTypeId";
	public string assetRecordTypeId = "defaultAssetTypeId";

	public void Awake ()
	{
		// Only the first controller on a GameObject named exactly "CloudKitController" becomes the
		// instance and survives scene loads; any other copy destroys only this component, not its
		// GameObject.
		if (instance == null && gameObject.name == "CloudKitController")
		{
			instance = this;
			DontDestroyOnLoad (gameObject);

		}
		else
		{
			Destroy(this);
		}
	
		//Redirect logs to ios debugger
		Application.logMessageReceived += CloudKitWrapper.LogToiOS;
	
	}
	
	
	/// <summary>
	/// Removes the log hook that Awake adds even for a rejected duplicate, and clears instance only
	/// if this copy owns it, so a destroyed duplicate leaves the live controller registered.
	/// </summary>
	public void OnDestroy()
	{
	    Application.logMessageReceived -= CloudKitWrapper.LogToiOS;
		if (instance == this)
			instance = null;
	}
	

	/////////////DATA//////////////

	public void SaveData(string _recordId, string _data)
	{
		// These checks only log: execution continues to the wrapper even with null or empty
		// values, and the wrapper logs the same checks again.
		if (CloudKitWrapper.IsStringNullOrEmpty (dataRecordTypeId))
		{
			Debug.LogError("dataRecordTypeId is null or empty, do not pass NULL or Empty parameter");
		}
		
		if (CloudKitWrapper.IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}




		if (CloudKitWrapper.IsStringNullOrEmpty (_data)) 
		{
			Debug.LogError("_data is null or empty, do not pass NULL or Empty parameter");
		}
		


		
		//Hay internet?
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			//No?

			//Sorry mate, you are lost
			Debug.LogError("Internet is not reachable");
			// With no network the save is not attempted, and the failure goes through
			// assetUpdateCallback with false, for data saves as well as asset saves.
			this.UpdateAssetCallbackFailure(_recordId);
			return;
		}
		
		// The outcome arrives later through a callback method that the wrapper names, not as a
		// return value.
		CloudKitWrapper.saveDataToCloud (dataRecordTypeId, _recordId, _data);
		
		
	}
	
	public void SaveAsset(string _recordId, string _assetPath)
	{

		if (CloudKitWrapper.IsStringNullOrEmpty (assetRecordTypeId)) 
		{
				Debug.LogError("assetRecordTypeId is null or empty, do not pass NULL or Empty parameter");
		}
		
		if (CloudKitWrapper.IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}

		
		if (CloudKitWrapper.IsStringNullOrEmpty (_assetPath)) 
		{
			Debug.LogError("_assetPath is null or empty, do not pass NULL or Empty parameter");
		}

		//Hay internet?
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
		//No?

		//Sorry mate, you are lost
		Debug.LogError("Internet is not reachable");
	
		this.UpdateAssetCallbackFailure(_recordId);
		return;
		}
		
		
		// Same hand-off as SaveData, with the asset record type and a local file path.
		CloudKitWrapper.saveAssetToCloud(assetRecordTypeId, _recordId, _assetPath);
		
		
	}
	
	/// <summary>
	/// Unlike the saves, fetches do no network check; the reply reaches DataFetchCallback as a raw
	/// string.
	/// </summary>
	public void FetchData(string _recordId)
	{
		
		if (CloudKitWrapper.IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}
		
		CloudKitWrapper.fetchDataFromCloud (_recordId);
	}
	
	
	public void FetchAsset(string _recordId)
	{
		
		if (CloudKitWrapper.IsStringNullOrEmpty (_recordId)) 
		{
			Debug.LogError("_recordId is null or empty, do not pass NULL or Empty parameter");
		}

		
		CloudKitWrapper.fetchAssetFromCloud (_recordId);
	}
	
	/// <summary>
	/// Queries every record of dataRecordTypeId; each result reaches dataQueryCallback.
	/// </summary>
	public void GetAllData()
	{
		if (CloudKitWrapper.IsStringNullOrEmpty (dataRecordTypeId)) 
		{
			Debug.LogError("dataRecordTypeId is null or empty, do not pass NULL or Empty parameter");
		}
		
		CloudKitWrapper.getAllDataFromCloud (dataRecordTypeId);
	}

	
	public void GetAllAssets()
	{
		if (CloudKitWrapper.IsStringNullOrEmpty (assetRecordTypeId)) 
		{
			Debug.LogError("assetRecordTypeId is null or empty, do not pass NULL or Empty parameter");
		}
		
		CloudKitWrapper.getAllAssetsFromCloud (assetRecordTypeId);
	}
	
	//Callbacks for assets

	private void AssetFetchCallback(string _data)
	{
		// The native reply is expected as a record id and an asset path separated by a newline.
		string[] separators = {"\n"};
	
		// StringSplitOptions.None keeps empty parts: "rec7\n/tmp/a.png" gives ["rec7",
		// "/tmp/a.png"], while "rec7\n" gives ["rec7", ""] and passes with an empty path; parts
		// after the second are ignored.
		string[] components = _data.Split(separators, StringSplitOptions.None);

		if (components.Length > 1) 
		{
			string recordID = components[0];
			string assetPath = components[1];
			if (assetFetchCallback != null) 
			{
				
				assetFetchCallback (recordID, assetPath);
			}
		} 
		else 
		{
			// A reply with no newline only logs, and no callback fires.
			Debug.LogError ("Failed to split string: " + _data);
		}


	}

	/// <summary>
	/// Data replies are passed through unparsed.
	/// </summary>
	private void DataFetchCallback(string _data)
	{
		if (dataFetchCallback != null)
		{
			dataFetchCallback(_data);
		}
	}


	/// <summary>
	/// Same parsing as AssetFetchCallback, but the result goes to assetQueryCallback.
	/// </summary>
	private void AssetQueryCallback(string _data)
	{
		string[] separators = {"\n"};
		
		string[] components = _data.Split(separators, StringSplitOptions.None);
		
		if (components.Length > 1) 
		{
			string recordID = components[0];
			string assetPath = components[1];

			if (assetQueryCallback != null) 
			{
				assetQueryCallback (recordID, assetPath);
			}
		} 
		else 
		{
			Debug.LogError ("Failed to split string: " + _data);
		}

		
	}
	
	private void DataQueryCallback(string _data)
	{
		if (dataQueryCallback != null)
		{
			dataQueryCallback(_data);
		}
	}
	
	

	/// <summary>
	/// The two update methods differ only in the bool they pass; the false case is also called
	/// directly by SaveData and SaveAsset.
	/// </summary>
	private void UpdateAssetCallbackSuccess(string _name)
	{
		
		if (assetUpdateCallback != null)
		{
			assetUpdateCallback(_name, true);
		}
		
	}
	
	private void UpdateAssetCallbackFailure(string _name)
	{
	
		if (assetUpdateCallback != null)
		{
			assetUpdateCallback(_name, false);
		}
		
	}
	
	
	/// <summary>
	/// The create pair reports through assetCreateCallback in the same way.
	/// </summary>
	private void CreateAssetCallbackSuccess(string _name)
	{
		
		if (assetCreateCallback != null)
		{
			assetCreateCallback(_name, true);
		}
		
	}
	
	private void CreateAssetCallbackFailure(string _name)
	{
		
		if (assetCreateCallback != null)
		{
			assetCreateCallback(_name, false);
		}
		
	}

}
