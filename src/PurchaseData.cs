/*
 * Holds one pack's store product id, ownership flag and price; Price starts at zero.
 */
using UnityEngine;

public class PurchaseData
{
    public string Id;
    public bool IsPurchased;
    public decimal Price;
    public string LocalizedPriceString;

    public PurchaseData(string id, bool is_purchased)
    {
        Id = id;
        IsPurchased = is_purchased;
        Price = 0;
    }
}
