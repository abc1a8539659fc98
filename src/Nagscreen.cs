/*
 * Purchase prompt for one pack: Buy starts the purchase and sets CloseableWindowsStack.DontClose,
 * while Update polls ServicesController each frame, closing the window and raising
 * BuyResultEvent(true) once the pack is owned.
 */
using UnityEngine;

public class Nagscreen : MonoBehaviour
{
	public delegate void BuyResult(bool result);

	[SerializeField]
	public PurchaseSettings.Packs m_PackForUnlock;

	public BuyResult BuyResultEvent;

	bool m_BuyInProgress = false;

	void Update()
	{
		if (ServicesController.IsPackPurchased(m_PackForUnlock))
		{
			this.Close();
			BuyResultEvent(true);
		}
	}

	public void Show()
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			gameObject.GetComponent<CloseableWindow>().AddToStack();
		}
	}

	public void Close()
	{
		// DontClose is only cleared if this window set it in Buy.
		if (m_BuyInProgress)
		{
			m_BuyInProgress = false;
			CloseableWindowsStack.DontClose = false;
		}

		gameObject.GetComponent<CloseableWindow>().RemoveFromStack();
		gameObject.SetActive(false);
	}

	public virtual void Buy()
	{
		m_BuyInProgress = true;
		CloseableWindowsStack.DontClose = true;
		ServicesController.PurchasePack(m_PackForUnlock);
	}

	public void RestorePurchases()
	{
		ServicesController.RestorePurchases();
	}
}
