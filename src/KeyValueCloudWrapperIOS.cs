/*
 * Static string key-value calls on a MonoBehaviour; as written, none of them stores or reads any
 * value.
 */
using UnityEngine;


public class KeyValueCloudWrapperIOS : MonoBehaviour
{
	public static void Synchronize()
	{
    }

	public static void SetString(string key, string value)
	{
	}

	public static string GetString(string key)
	{
		return string.Empty;
	}

	public static void RemoveObjectForKey(string key)
	{
	}
}
