/*
 * Shows one bill's description and amount and routes the pay button to the given callback. Every
 * frame it refreshes the remaining time and the animator's elapsed fraction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BillView : MonoBehaviour
{
	public Text Money;
	public Text Description;
	public Button Pay;
	public Text TimeText;
	public Animator TimeAnimator;

	private BillChecker.Bill m_Bill;

	public void Init( BillChecker.Bill bill, Action pay_callback )
	{
		Description.text = LC.T( bill.Description, false );
		Money.text = "$ " + bill.Money.ToString();
		Pay.onClick.AddListener( () => {
			pay_callback();
		} );
		m_Bill = bill;
	}

	void Start()
	{

	}

	void Update()
	{
		// Remaining time is shown in whole hours rounded up, e.g. 5400 remaining gives 1.5, shown
		// as 2.
		TimeText.text = Mathf.CeilToInt( m_Bill.Ramaining / 3600f ).ToString();
		if( TimeAnimator )
		{
			TimeAnimator.SetFloat( "koeff", 1f - m_Bill.Ramaining / m_Bill.Time );
		}
	}
}
