/*
 * Settings asset with two id mapping lists, plus extension methods that translate an id through a
 * list in either direction, returning the input unchanged when no mapping applies.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ServicesSettings : BalanceSingleton<ServicesSettings> 
{
    public struct MappingId
    {
        public string Key;
        public string Value;
    }

    public List<MappingId> AutoUnlockedMap;
    public List<MappingId> OriginMap;
}

public static class ServicesSettingsExtensions
{
    public static string GetValue( this List<ServicesSettings.MappingId> list, string key )
    {
        // With no match FirstOrDefault returns a default struct whose Value is null, so an unknown
        // key, or one mapped to an empty string, comes back as itself.
        string value = list.FirstOrDefault( i => i.Key.Equals( key ) ).Value;
        return string.IsNullOrEmpty( value ) ? key : value;
    }

    public static string GetKey( this List<ServicesSettings.MappingId> list, string value )
    {
		string key = list.FirstOrDefault( i => i.Value.Equals( value ) ).Key;
		return string.IsNullOrEmpty( key ) ? value : key;
    }
}
