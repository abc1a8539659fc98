using UnityEngine;
using FullInspector;

/// <summary>
/// Comon searchable object settings
/// </summary>
public class PropsSettings : BalanceObject  
{
    /// <summary>
    /// intems shoping for this pros
    /// </summary>
	public readonly ShopItem m_ShopItem;
}
