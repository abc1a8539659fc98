/*
 * Each subclass T gets its own static slot, holding whichever asset of that type was enabled last.
 */
using UnityEngine;

public class BalanceSingleton<T> : BalanceObject where T : BalanceSingleton<T>
{
    static T m_Instance;
    public static T instance { get { return m_Instance; } }

    protected override void OnEnable()
    {
        base.OnEnable();
        m_Instance = this as T;
    }

    public virtual void Init()
    {
    }
}
