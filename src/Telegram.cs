/*
 * Data for one day's telegram: its texts, the money it asks for and the items it requests.
 * TelegramsController reads it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Telegram : BalanceObject{
    public string Id;
    public string MainText;
    public string ThanksText;
    public string TroubleText;
    public int Money;
    public InventoryItemBase[] Items;
}
