/*
 * PropertyAttribute marker placed on UniqueId.UID; it holds no data of its own.
 */
using UnityEngine;

public class UniqueIdentifierAttribute : PropertyAttribute
{
    public UniqueIdentifierAttribute()
    {
    }
}
