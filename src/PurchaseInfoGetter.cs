/*
 * Shows a pack's localized price once at Start, or empty text when no purchase data is available.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseInfoGetter : MonoBehaviour 
{
    public PurchaseSettings.Packs m_PurchasePack;
    public Text m_PriceText;

	void Start () 
    {
        var data = ServicesController.GetPurchaseData(m_PurchasePack);
        if (m_PriceText)
        {
            m_PriceText.text = data != null ? data.LocalizedPriceString : string.Empty;
        }
	}
}
