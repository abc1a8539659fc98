/*
 * Empty ScriptableObject type with no fields or behaviour of its own.
 */
using FullInspector;
using UnityEngine;
public class GameData : ScriptableObject
{

}
