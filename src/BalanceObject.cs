/*
 * Gives balance assets equality by asset name: two are equal when both are live Unity objects with
 * the same name, and hashing uses the name too.
 */
using FullInspector;
using UnityEngine;

public class BalanceObject : BaseScriptableObject
{
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        var other = obj as BalanceObject;
        return other && Equals(other);
    }

    public bool Equals(BalanceObject obj)
    {
        return obj && name == obj.name;
    }

    public override int GetHashCode()
    {
        return name.GetHashCode();
    }

    public static bool operator ==(BalanceObject a, BalanceObject b)
    {
        // Casting to object skips this overload, so null compared with null is true without
        // recursion.
        if ((object)a == null)
        {
            return (object)b == null ? true : false;
        }

        return a.Equals(b);
    }

    public static bool operator !=(BalanceObject a, BalanceObject b)
    {
        return !(a == b);
    }
}
