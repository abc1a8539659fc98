/*
 * Shows one telegram each day and collects the player's answer. Init hooks ShowNext to the
 * day-start event. ShowNext pauses time, adds the day's money to a running debt and adds a toggle
 * for each requested item. Answer unpauses time, pays the debt if its toggle is on and removes
 * each chosen item from the inventory. Sending the winning item, or answering on or after the last
 * telegram's day, opens the game-over window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TelegramsController : MonoBehaviour{
	public string Unit;
    public Text MainText;
    public Toggle MoneySample;
    public Toggle ItemSample;
	public InventoryItem WinItem;
	public GameOverWindow GameOver;
    public Telegram[] Telegrams;

    private Dictionary<Toggle,InventoryItemBase> Items = new Dictionary<Toggle, InventoryItemBase>();
    private int m_Money;

    public void Init() {
        ItemSample.gameObject.SetActive(false);
        TimeManager.instance.DayStartedEvent += ShowNext;
        gameObject.SetActive(false);
    }

    private void Update(){
	}

    public void Answer(){
        gameObject.SetActive(false);
        TimeManager.instance.Pause(false);

        // Paying clears the whole accumulated debt. Unpaid money carries into the next day's
        // total.
        if (MoneySample.isOn) {
            Funds.instance.AddMoney(-m_Money);
            m_Money = 0;
        }

        foreach (var item in Items) {
            if (item.Key.isOn) {
                item.Key.gameObject.SetActive(false);
                Player.instance.inventory.Remove(item.Value);
				// Items are matched by name. The return skips the remaining items and the last-day
				// check.
				if (item.Value.name.Equals(WinItem.name)){
					GameOver.Show(LC.I("patient_cured"));
					return;
				}
            }
        }
        if (TimeManager.instance.day >= Telegrams.Length) {
			GameOver.Show(LC.I("no_money_to_heal"));
        }
    }

    public void ShowNext(int _day){
        gameObject.SetActive(true);
        TimeManager.instance.Pause(true);

	    // Day 1 maps to Telegrams[0].
	    var telegram = Telegrams[_day - 1];
        // The trouble text is chosen while money from earlier days is still unpaid.
        MainText.text = LC.T(telegram.MainText) + (m_Money > 0 ? LC.T(telegram.TroubleText) : LC.T(telegram.ThanksText));

        m_Money += telegram.Money;
        MoneySample.transform.FindChild("Label").GetComponent<Text>().text = m_Money + Unit;
	    MoneySample.isOn = false;
        // Paying needs strictly more funds than the debt, so equal funds cannot pay.
        MoneySample.interactable = Funds.instance.money > m_Money;
        MoneySample.gameObject.SetActive(m_Money > 0);

	    foreach (var item in telegram.Items){
            var itemObj = Instantiate(ItemSample);
            itemObj.transform.FindChild("Image").GetComponent<Image>().sprite = item.icon;
            itemObj.transform.FindChild("Label").GetComponent<Text>().text = LC.T(item.Name);
            itemObj.transform.SetParent(ItemSample.transform.parent);
            itemObj.transform.localScale = Vector3.one;
            itemObj.gameObject.SetActive(true);
            Items.Add(itemObj, item);
        }

	    // Item toggles from earlier days stay in Items, so each one is checked against the
	    // inventory again every day.
	    foreach (var item in Items){
            var inInventory = Player.instance.inventory.Find(item.Value.name) != null;
            item.Key.interactable = inInventory;
            item.Key.transform.FindChild("enable").gameObject.SetActive(!inInventory);

        }
    }
}
