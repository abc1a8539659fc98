/*
 * On Start, activates the GameObject listed for the current platform version and deactivates every
 * other listed object. If no entry matches, lookup moves up through Platforms.GetParent until Any.
 * If nothing matches even then, all listed objects end up inactive.
 */
using System;
using System.Linq;
using UnityEngine;

public class PlatformGameObjectSelector : MonoBehaviour
{
	[Serializable]
	public class PlatformGameObject
	{
		public Platforms.PlatformVersions m_Version;
		public GameObject m_Object;
	}

	[SerializeField]
	public PlatformGameObject[] m_Objects;

	private void Start()
	{
		var go = GetObjectForVersion(Platforms.CurrentVersion);

		foreach(var platformObj in m_Objects)
		{
			if (platformObj.m_Object)
			{
				platformObj.m_Object.SetActive(platformObj.m_Object == go);
			}
		}
	}

	private GameObject GetObjectForVersion(Platforms.PlatformVersions version)
	{
		// When versions are listed twice, the first entry wins.
		var obj = m_Objects.FirstOrDefault(_obj => _obj.m_Version == version);
		if (obj != null)
		{
			return obj.m_Object;
		}

		if (version != Platforms.PlatformVersions.Any)
		{
			return GetObjectForVersion(Platforms.GetParent(version));
		}

		return null;
	}
}
