/*
 * Maps each purchasable pack to the chapters it unlocks; the combined pack has its own entry and
 * chapter list.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchaseSettings : BalanceSingleton<PurchaseSettings>
{
    public enum Packs
    {
        Main,
        BlissfulSleep,
        MainAndBlissfulSleep
    }

    public class PurchasePack
    {
        public ChaptersSettings.Chapters[] ChaptersForUnlock;
    }

    [SerializeField]
    public readonly Dictionary<Packs, PurchasePack> Settings = new Dictionary<Packs, PurchasePack>();
}
