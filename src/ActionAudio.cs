/*
 * Sound data edited in the inspector. An ActionAudio holds one clip with its playback settings and
 * tags; a GenderActionAudio holds several of them, to be chosen by tag.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;

public abstract class ActionAudioBase
{
}

public class ActionAudio : ActionAudioBase
{
	public enum AudioTags
	{
		Any,
		Man,
		Woman,
		Daughter, Son,
		OldMan,
		OldWoman,
		Wife,
		Chief,
		Cat,
		Girl,
		Boy
	}

	public AudioClip Clip;

	[FullInspector.InspectorRange(0f, 1f)]
	public float Volume = 1;

	[FullInspector.InspectorRange(-3f, 3f)]
	public float Pitch = 1;

	public float Delay = 0;

	public bool Loop;
	/// <summary>
	/// Start offset into the clip in seconds; any time the caller passes is added to it before
	/// playback.
	/// </summary>
	public float Shift = 0;

	public string Key;

	public List<AudioTags> Tags;
}

public class GenderActionAudio : ActionAudioBase
{
	public ActionAudio[] List;
}
