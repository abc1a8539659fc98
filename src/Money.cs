/*
 * Button handler that opens the economics page of the Book singleton only while that book is
 * active, and then makes sure the linked toggle is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class Money : MonoBehaviour
{
	public Toggle Toggle;

	public Money()
	{
		return;
	}

	private void Start()
	{
		return;
	}

	public void ShowEconomyTab()
	{
		if (BehaviourSingleton<Book>.instance.gameObject.activeSelf)
		{
			BehaviourSingleton<Book>.instance.OpenEconomicsPage();
			if (!this.Toggle.isOn)
			{
				this.Toggle.isOn = true;
			}
		}
		return;
	}

	private void Update()
	{
		return;
	}
}
