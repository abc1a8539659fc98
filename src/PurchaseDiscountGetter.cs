/*
 * Shows how much cheaper a bundle pack is than the sum of the packs listed in m_AnotherPacks, or
 * hides the label when it is not cheaper; missing purchase data counts as price 0.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseDiscountGetter : MonoBehaviour 
{
    public PurchaseSettings.Packs m_MainPack;
    public PurchaseSettings.Packs[] m_AnotherPacks;
    public Text m_Text;
    public string m_Format = "-{0}%";

	void Start() 
    {
        var dlcPriceSum = m_AnotherPacks.Aggregate(0M, (prev, cur_pack) =>
        {
            var data = ServicesController.GetPurchaseData(cur_pack);
            return prev + (data != null ? data.Price : 0);
        });
        var mainPackData = ServicesController.GetPurchaseData(m_MainPack);
        var mainPrice = (mainPackData != null ? mainPackData.Price : 0);

        if (mainPrice < dlcPriceSum)
        {
            // Decimal math: parts 10 + 10 and main 15 give 25, shown as "-25%"; a main price of 0
            // gives 100, capped to 99.
            m_Text.text = string.Format(m_Format, Math.Min(Math.Round((1 - mainPrice / dlcPriceSum) * 100), 99));
        }
        else
        {
            m_Text.gameObject.SetActive(false);
        }
	}
}
