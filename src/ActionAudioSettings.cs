/*
 * Reduces the stored audio data to one playable entry. A single ActionAudio is returned unchanged;
 * a GenderActionAudio yields its first entry whose Tags are null or contain the requested tag, and
 * null if no entry matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionAudioSettings : BalanceObject
{
	public ActionAudioBase Data = new ActionAudio();

	public ActionAudio GetActionAudio(ActionAudio.AudioTags type = ActionAudio.AudioTags.Any)
	{
		if(Data is GenderActionAudio)
		{
			GenderActionAudio data = Data as GenderActionAudio;
			foreach(var item in data.List)
			{
				// Null Tags match any request. For example, asking for Woman with entries tagged
				// [Man] and then null returns the second entry. A request for Any matches only
				// entries tagged Any or untagged.
				if(item.Tags == null || item.Tags.Contains(type))
					return item;
			}
			return null;
		}
		else if(Data is ActionAudio)
		{
			return Data as ActionAudio;
		}
		else
		{
			return null;
		}
	}

	public string GetKey(ActionAudio.AudioTags type)
	{
		var result = GetActionAudio(type);
		return result == null ? string.Empty : result.Key;
	}
}
