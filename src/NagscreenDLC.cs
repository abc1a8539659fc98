/*
 * Lets the DLC purchase start only when the Main pack is owned; otherwise reports false.
 */
using UnityEngine;

public class NagscreenDLC : Nagscreen {

    public override void Buy()
    {
        if (ServicesController.IsPackPurchased(PurchaseSettings.Packs.Main))
        {
            base.Buy();
        }
        else
        {
            BuyResultEvent(false);
        }
    }
}
