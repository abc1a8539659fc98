/*
 * Asset holding one audio clip per language, keyed by SystemLanguage.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizedAudioData : BalanceObject
{
    public Dictionary<SystemLanguage, AudioClip> Clips;
}
