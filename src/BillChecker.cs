/*
 * Keeps a list of bills that each count down in game time, exposed through the read-only bills
 * collection. AddBill appends a bill with a fresh badge under unread and shows a popup that opens
 * the bills page. PayBill deducts the amount and drops the bill. Update shows an expired bill in
 * Window and removes it. Save writes the count, then each bill; load reads them back in that order
 * and rebuilds the badges.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BillChecker : BehaviourSingleton<BillChecker>, SaveLoadHandler {

	
	public BillWindow Window;

	/// <summary>
	/// Bills still pending; ObservableList lets views follow additions and removals.
	/// </summary>
	private ObservableList<Bill> m_Bills = new ObservableList<Bill>();

	[NonSerialized]
	public Badge.Controller unread;

	public IObservableCollection<Bill> bills {
		get {
			return m_Bills;
		}
	}

	void SaveLoadHandler.OnLoad(Queue<object> data){
		var count = (int)data.Dequeue ();
		while(count-- > 0){
			var b = (Bill)data.Dequeue ();
			m_Bills.Add (b);
			// The badge flag is the inverse of the saved Shown, so a bill that was read loads as
			// already seen.
			b.Unread = new Badge.Controller (unread, !(b.Shown));
		}
	}
		
	void SaveLoadHandler.OnSave(Queue<object> data){
		data.Enqueue (m_Bills.Count);
		foreach(var b in m_Bills){
			// Shown is refreshed from the badge just before writing, because Unread itself is
			// NonSerialized and is not saved.
			b.Shown = !b.Unread.shown;
			data.Enqueue (b);
		}
	}

	string SaveLoadHandler.HandlerID () {
		return SaveLoadManager.GetUID (gameObject);
	}

	void Awake() {
	}

	public void AddBill (int money, string desc, float time) {
		m_Bills.Add(new Bill() { Money = money, Description = desc, Time = time, Ramaining = time, Unread = new Badge.Controller (unread, true)});
		Popup.instance.AddCommon ("$19693", () => {
			Book.instance.OpenBillsPage ();
		});
	}
		
	public void PayBill(Bill bill) {
		Funds.instance.AddMoney (-bill.Money);
		bill.Unread.Hide ();
		m_Bills.Remove(bill);
	}
		
	void Update () {
		var time = TimeManager.instance.gameTimeDelta;
		// Only one expired bill is handled per frame; the break also stops the loop after the list
		// has shrunk. Example: 0.5 remaining with a 0.3 delta leaves 0.2, then -0.1, and the bill
		// expires on the frame after that.
		for(int i = 0; i < m_Bills.Count; i++){
			if(m_Bills[i].Ramaining > 0) {
				m_Bills[i].Ramaining -= time;
			} else {
				Window.Show(m_Bills[i].Description, m_Bills[i].Money);
				m_Bills[i].Unread.Hide ();
				m_Bills.Remove (m_Bills[i]);
				break;
			}
		}
	}

	public class Bill {
		public int Money;
		public string Description;
		public float Time;
		public float Ramaining;
		public bool Shown;

		[NonSerialized]
		public Badge.Controller Unread;
	}
}
