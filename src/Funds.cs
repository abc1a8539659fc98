/*
 * Tracks the player's money and state points and books most changes into per-source daily award
 * and cost tallies, which are cleared whenever the time manager starts a new day. Callers use the
 * Add and Buy methods, which go through the private money and statePoints setters; these raise
 * change events, and the money setter also shows the fired window on a negative balance and
 * notifies quest money conditions. Save and load move all counters as one ordered queue, and a
 * load sets a flag so Update checks for negative money once loading has finished.
 */
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;




public class Funds : BehaviourSingleton<Funds>, SaveLoadHandler
{
    /// <summary>
    /// Both events receive the signed change, not the new total, and fire only when that change is
    /// non-zero.
    /// </summary>
    public event System.Action<int> ChangeMoneyEvent;
    public event System.Action<int> ChangeStatePointsEvent;

    private int m_Money = 0;
    private bool m_PlayerWarned = false;
    private int m_StatePoints = 0;

    /// <summary>
    /// Award fields collect positive amounts, while penalty, purchase and repair fields collect
    /// negative amounts and so stay at or below zero.
    /// </summary>
    int m_DailyQuestsAward = 0;
    int m_DailyQuestsPenalties = 0;
    int m_DailyQuestsAwardSP = 0;
    int m_DailyQuestsPenaltiesSP = 0;

    int m_DailyDialoguesAward = 0;
    int m_DailyDialoguesPenalties = 0;
    int m_DailyDialoguesAwardSP = 0;
    int m_DailyDialoguesPenaltiesSP = 0;

    int m_DailySalesNpc = 0;
    int m_DailyPurchasesNpc = 0;

    int m_DailyReportsAward = 0;
    int m_DailyReportsPenalty = 0;

    int m_DailyCharacteristicsAward = 0;
    int m_DailyCharacteristicsPenalty = 0;

    int m_DailyBlackmailAward = 0;

    int m_DailyDossierAwardSP = 0;

    int m_DailyPurchases = 0;
    int m_DailyPurchasesSP = 0;

    int m_DailyApartmentsRepairs = 0;

    /// <summary>
    /// The order here must match OnLoad exactly, because values are read back by position; a new
    /// field must be added at the same place in both.
    /// </summary>
    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        data.Enqueue(m_Money);
        data.Enqueue(m_PlayerWarned);
        data.Enqueue(m_StatePoints);

        data.Enqueue(m_DailyQuestsAward);
        data.Enqueue(m_DailyQuestsPenalties);
        data.Enqueue(m_DailyQuestsAwardSP);
        data.Enqueue(m_DailyQuestsPenaltiesSP);

        data.Enqueue(m_DailyDialoguesAward);
        data.Enqueue(m_DailyDialoguesPenalties);
        data.Enqueue(m_DailyDialoguesAwardSP);
        data.Enqueue(m_DailyDialoguesPenaltiesSP);

        data.Enqueue(m_DailySalesNpc);
        data.Enqueue(m_DailyPurchasesNpc);

        data.Enqueue(m_DailyReportsAward);
        data.Enqueue(m_DailyReportsPenalty);
        data.Enqueue(m_DailyCharacteristicsAward);
        data.Enqueue(m_DailyCharacteristicsPenalty);
        data.Enqueue(m_DailyBlackmailAward);
        data.Enqueue(m_DailyDossierAwardSP);

        data.Enqueue(m_DailyPurchases);
        data.Enqueue(m_DailyPurchasesSP);

        data.Enqueue(m_DailyApartmentsRepairs);
    }

    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        // Each value is cast to the type saved at the same position, so a mismatched order throws
        // InvalidCastException.
        m_Money = (int)data.Dequeue();
        m_PlayerWarned = (bool)data.Dequeue();
        m_StatePoints = (int)data.Dequeue();

        m_DailyQuestsAward = (int)data.Dequeue();
        m_DailyQuestsPenalties = (int)data.Dequeue();
        m_DailyQuestsAwardSP = (int)data.Dequeue();
        m_DailyQuestsPenaltiesSP = (int)data.Dequeue();

        m_DailyDialoguesAward = (int)data.Dequeue();
        m_DailyDialoguesPenalties = (int)data.Dequeue();
        m_DailyDialoguesAwardSP = (int)data.Dequeue();
        m_DailyDialoguesPenaltiesSP = (int)data.Dequeue();

        m_DailySalesNpc = (int)data.Dequeue();
        m_DailyPurchasesNpc = (int)data.Dequeue();

        m_DailyReportsAward = (int)data.Dequeue();
        m_DailyReportsPenalty = (int)data.Dequeue();
        m_DailyCharacteristicsAward = (int)data.Dequeue();
        m_DailyCharacteristicsPenalty = (int)data.Dequeue();
        m_DailyBlackmailAward = (int)data.Dequeue();
        m_DailyDossierAwardSP = (int)data.Dequeue();

        m_DailyPurchases = (int)data.Dequeue();
        m_DailyPurchasesSP = (int)data.Dequeue();

        m_DailyApartmentsRepairs = (int)data.Dequeue();

        BehaviourSingleton<SceneGui>.instance.UpdateFunds(m_Money, m_StatePoints);
        // Assigning money to itself gives a change of zero, so ChangeMoneyEvent does not fire, but
        // the setter still runs its negative-money and quest-condition steps.
        money = m_Money;
        // Defers the negative-money check to Update, which waits until no load is in progress.
        m_CheckMoney = true;
    }

    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }

    public int dailyProfitMoney
    {
        // Sums today's money award tallies; all are zero or positive except blackmail, whose tally
        // takes values of either sign.
        get => m_DailyQuestsAward + m_DailyDialoguesAward + m_DailySalesNpc + 
            m_DailyCharacteristicsAward + m_DailyReportsAward + m_DailyBlackmailAward;
    }

	public int dailyProfitSP
	{
		get => m_DailyQuestsAwardSP + m_DailyDialoguesAwardSP + m_DailyDossierAwardSP;
	}

    public int dailyCostsMoney
    {
        // Negates the sum of the negative tallies so costs come out positive: a quest penalty of
        // -30 and a repair of 50, stored as -50, give 80.
        get => -(
            m_DailyApartmentsRepairs 
            + m_DailyQuestsPenalties 
            + m_DailyDialoguesPenalties 
            + m_DailyPurchases 
            + m_DailyPurchasesNpc 
            + m_DailyCharacteristicsPenalty 
            + m_DailyReportsPenalty);
    }

    public int dailyCostsSP
    {
        // Same sign rule as dailyCostsMoney, over the state-point penalty and purchase tallies.
        get => -(m_DailyQuestsPenaltiesSP + m_DailyDialoguesPenaltiesSP + m_DailyPurchasesSP);
    }

    public int Money
    {
        get => m_Money;
    }

    public int StatePoints
    {
        get => m_StatePoints;
    }

    void Awake()
    {
        SaveLoadManager.Handle(this);
    }
    void Start()
    {
        // Writes the fields directly, bypassing the setters, so no change events or quest
        // conditions fire for the starting balances.
        m_Money = BalanceSingleton<GameSettings>.instance.InitalMoney;
        m_StatePoints = BalanceSingleton<GameSettings>.instance.InitialStatePoints;
        BehaviourSingleton<SceneGui>.instance.UpdateFunds(m_Money, m_StatePoints);

        // The day number is ignored; only the daily tallies are cleared.
        BehaviourSingleton<TimeManager>.instance.DayStartedEvent += day => ResetDailyValues();
    }

    /// <summary>
    /// Set by OnLoad so the negative-money check runs once, after loading ends.
    /// </summary>
    bool m_CheckMoney = false;

    void Update()
    {
        // While loading, a pending check is held for a later frame rather than dropped.
        if (SaveLoadManager.IsLoadInProgress)
        {
            return;
        }

        if (m_CheckMoney)
        {
            m_CheckMoney = false;

            if (m_Money < 0)
            {
                FiredWindow.Show(233);
            }
        }
    }

    /// <summary>
    /// Clears all nineteen daily tallies but leaves money, state points and the warned flag
    /// untouched.
    /// </summary>
    public void ResetDailyValues()
    {

        m_DailyQuestsAward = 0;
        m_DailyQuestsPenalties = 0;
        m_DailyQuestsAwardSP = 0;
        m_DailyQuestsPenaltiesSP = 0;


        m_DailyDialoguesAward = 0;
        m_DailyDialoguesPenalties = 0;
        m_DailyDialoguesAwardSP = 0;
        m_DailyDialoguesPenaltiesSP = 0;

        m_DailySalesNpc = 0;
        m_DailyPurchasesNpc = 0;

        m_DailyReportsAward = 0;
        m_DailyReportsPenalty = 0;

        m_DailyCharacteristicsAward = 0;
        m_DailyCharacteristicsPenalty = 0;

        m_DailyBlackmailAward = 0;

        m_DailyDossierAwardSP = 0;

        m_DailyPurchases = 0;
        m_DailyPurchasesSP = 0;

        m_DailyApartmentsRepairs = 0;
    }
    #region Get_Set_Money
    public int money
    {
        get { return m_Money; }
        private set
        {
            // The change is taken before assignment, so events and quests get the signed
            // difference: going from 100 to 70 passes -30.
            int change = value - m_Money;

            m_Money = value;

            if (change != 0 && ChangeMoneyEvent != null)
            {
                ChangeMoneyEvent(change);
            }

            // Money is not clamped; a negative balance outside loading shows the fired window at
            // once.
            if (m_Money < 0 && !SaveLoadManager.IsLoadInProgress)
            {
                FiredWindow.Show(233);
            }

            // Runs on every set, including a change of zero.
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<MoneyCondition>(change);
        }
    }

    public int statePoints
    {
        get { return m_StatePoints; }
        private set
        {
            // The change comes from the requested value before clamping: from 5, adding -20 stores
            // 0 but reports -20.
            int change = value - m_StatePoints;

            m_StatePoints = value < 0 ? 0 : value;

            if (change != 0 && ChangeStatePointsEvent != null)
            {
                ChangeStatePointsEvent(change);
            }
        }
    }
    #endregion

    public bool CanBuy(int price, InventoryItemBase.CurrencyInShop _currency = InventoryItemBase.CurrencyInShop.Money)
    {
        // A price equal to the balance of the chosen currency is allowed.
        return _currency == InventoryItemBase.CurrencyInShop.Money
            ? price <= money
            : price <= statePoints;
    }

    #region Add_Money_SP
    public void AddQuestMoney(int value)
    {
        // Money changes first, then the amount is booked to the award or penalty tally by sign;
        // zero counts as an award and adds nothing.
        money = money + value;

        if (value >= 0)
        {
            m_DailyQuestsAward += value;
        }
        else
        {
            m_DailyQuestsPenalties += value;
        }
    }

    public void AddQuestSP(int value)
    {
        statePoints += value;

        if (value >= 0)
        {
            m_DailyQuestsAwardSP += value;
        }
        else
        {
            m_DailyQuestsPenaltiesSP += value;
        }
    }

    public void AddDialogueMoney(int value)
    {
        money = money + value;

        if (value >= 0)
        {
            m_DailyDialoguesAward += value;
        }
        else
        {
            m_DailyDialoguesPenalties += value;
        }
    }

    public void AddDialogueSP(int value)
    {
        statePoints += value;

        if (value >= 0)
        {
            m_DailyDialoguesAwardSP += value;
        }
        else
        {
            m_DailyDialoguesPenaltiesSP += value;
        }
    }

    public void AddNpcSaleMoney(int value)
    {
        money = money + value;

        // Negative values are booked as NPC purchases rather than as a penalty.
        if (value >= 0)
        {
            m_DailySalesNpc += value;
        }
        else
        {
            m_DailyPurchasesNpc += value;
        }
    }

    public void AddReportMoney(int value)
    {
        money = money + value;

        if (value >= 0)
        {
            m_DailyReportsAward += value;
        }
        else
        {
            m_DailyReportsPenalty += value;
        }
    }

    public void AddCharacteristicMoney(int value)
    {
        money = money + value;

        if (value >= 0)
        {
            m_DailyCharacteristicsAward += value;
        }
        else
        {
            m_DailyCharacteristicsPenalty += value;
        }
    }

    public void AddBlackmailMoney(int value)
    {
        money = money + value;
        // Blackmail has a single tally, so negative values lower the award total.
        m_DailyBlackmailAward += value;
    }

    public void AddDossierSP(int value)
    {
        statePoints = statePoints + value;
        m_DailyDossierAwardSP += value;
    }

    public void AddMoney(int val)
    {
        // No daily tally is touched, so this change never shows in the daily profit or cost
        // figures.
        money = money + val;
    }

    public void AddStatePoints(int _value)
    {
        // Like AddMoney, this changes state points without booking any daily tally.
        statePoints = statePoints + _value;
    }
    #endregion

    #region Buy_Furniture
    public void BuyFurniture(int value, string furnitureName, InventoryItemBase.CurrencyInShop _currency = InventoryItemBase.CurrencyInShop.Money)
    {
        // The price is booked as a negative purchase tally in the chosen currency only when the
        // deduction succeeded.
        Buy(value,
            purchased =>
            {
                if (purchased)
                {
                    switch (_currency)
                    {
                        case InventoryItemBase.CurrencyInShop.Money:
                            m_DailyPurchases -= value;
                            break;

                        case InventoryItemBase.CurrencyInShop.StatePoints:
                            m_DailyPurchasesSP -= value;
                            break;
                    }
                }
            },
            _currency);
    }

    public void BuyRepair(int value, int apartment, System.Action<bool> buyCallback)
    {
        // buyCallback is called whatever the outcome, with false when the balance was too low, so
        // it must not be null.
        Buy(value,
            purchased =>
            {
                if (purchased)
                {
                    m_DailyApartmentsRepairs -= value;
                }

                buyCallback(purchased);
            });
    }
    #endregion

    /// <summary>
    /// Checks and deducts in one step; with too small a balance nothing changes and false is
    /// returned.
    /// </summary>
    bool Buy(int price, InventoryItemBase.CurrencyInShop _currency = InventoryItemBase.CurrencyInShop.Money)
    {
        var buyed = false;

        if (CanBuy(price, _currency))
        {
            if (_currency == InventoryItemBase.CurrencyInShop.Money)
            {
                money -= price;
            }
            else
            {
                statePoints -= price;
            }

            buyed = true;
        }

        return buyed;
    }

    public void FightPenalty(int healthCost)
    {
    }

    void Buy(int price, System.Action<bool> buyCallback, InventoryItemBase.CurrencyInShop _currency = InventoryItemBase.CurrencyInShop.Money)
    {
        // The purchase runs at once and its result goes straight to the callback.
        buyCallback(Buy(price, _currency));
    }
}
