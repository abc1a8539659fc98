/*
 * Defines platform variants as a tree rooted at Any, and reports the build's current variant.
 */
using UnityEngine;

public class Platforms
{
	public enum PlatformVersions
	{
		Any,
		Android,
		AndroidAmazon,
		AndroidGplay,
		AndroidGplayPremium,
		AndroidGplayFreemium,
		AndroidTapTap,
		AndroidTapTapPremium,
		AndroidTapTapFreemium,
		IOs,
	}

	/// <summary>
	/// Fixed in code, so changing the target build means editing this value.
	/// </summary>
	public static PlatformVersions CurrentVersion
	{
		get
		{
			return PlatformVersions.AndroidGplayFreemium;
		}
	}

	/// <summary>
	/// Maps a version to its parent, for example AndroidGplayFreemium to AndroidGplay to Android to
	/// Any. Any maps to itself, so recursive callers must stop at Any themselves.
	/// </summary>
	public static PlatformVersions GetParent(PlatformVersions version)
	{
		switch(version)
		{
			case PlatformVersions.Any:
			case PlatformVersions.Android: return PlatformVersions.Any;
			case PlatformVersions.AndroidAmazon:
			case PlatformVersions.AndroidGplay: return PlatformVersions.Android;
			case PlatformVersions.AndroidGplayPremium:
			case PlatformVersions.AndroidGplayFreemium: return PlatformVersions.AndroidGplay;
			case PlatformVersions.AndroidTapTap: return PlatformVersions.Android;
			case PlatformVersions.AndroidTapTapPremium:
			case PlatformVersions.AndroidTapTapFreemium: return PlatformVersions.AndroidTapTap;
			case PlatformVersions.IOs: return PlatformVersions.Any;
		}

		// An integer cast to an undefined member lands here, logs an error and falls back to Any.
		Debug.LogErrorFormat("Invalid version '{0}'", version);
		return PlatformVersions.Any;
	}

}
