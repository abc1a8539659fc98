/*
 * Holds the game's balance values as a singleton asset. Each per-difficulty list is read through a
 * property that indexes it with CURRENT_MODE, and dialogue variables resolve against the same
 * index. Chapter start values are read by passing a scalar default and a per-chapter dictionary to
 * Misc.GetChapterValue. Day length in real minutes is turned into a game-time rate by
 * timeKoefficient. The asset also keeps references to shared NPC actions, door sounds, shop and
 * item lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using FullInspector;

using System.Linq;

public class GameSettings : BalanceSingleton<GameSettings>
{
    /// <summary>
    /// A named dialogue value with one entry per difficulty mode, resolved through the shared
    /// GameSettings instance.
    /// </summary>
    public class DialogueVar
    {
        public readonly string name;
        public readonly List<float> val;

        public float GetValue()
        {
            // Throws ArgumentOutOfRangeException when val has fewer than CURRENT_MODE + 1 entries.
            return val[instance.CURRENT_MODE];
        }
    }

    #region препятствия

    /// <summary>
    /// Index into every per-difficulty list below, so each list needs an entry for every mode in
    /// use; a negative or too large value makes all mode properties throw.
    /// </summary>
    [InspectorHeader("NON CONSTANT(0 - normal, 1 - easy, etc)"), InspectorName("ТЕКУЩАЯ СЛОЖНОСТЬ")]
    [InspectorMargin(8)]
    public int CURRENT_MODE;

    /// <summary>
    /// Scalar default handed to Misc.GetChapterValue together with chaptersInitialMoney.
    /// </summary>
    [SerializeField]
    readonly int initalMoney = 1000;
    [SerializeField]
    readonly int initialStatePoints = 300;

    [SerializeField] Dictionary<ChaptersSettings.Chapters, int> chaptersInitialMoney;

    [SerializeField] Dictionary<ChaptersSettings.Chapters, int> chaptersInitialStatePoints;

    [SerializeField] Dictionary<ChaptersSettings.Chapters, int> chaptersStartMonth;

    [SerializeField] Dictionary<ChaptersSettings.Chapters, int> chaptersStartDay;

    /// <summary>
    /// Real minutes per game day; timeKoefficient divides by it, so zero gives an infinite rate.
    /// </summary>
    [InspectorName("Длительность суток(мин)")]
    public readonly float dayLenght = 3f;

    [InspectorName("Год")]
    public int m_StartYear = 1984;

    [InspectorName("Месяц")]
    [SerializeField]
    int startMonth = 1;

    [InspectorName("День")]
    [SerializeField]
    int startDay = 1;

    [InspectorName("Час начала дня")]
    [Range(0, 24)]
    public int m_DayStartHour = 6; 

    /// <summary>
    /// No initializer, so it is 0 unless set in the inspector.
    /// </summary>
    [InspectorName("Час окончания дня")]
    [Range(0, 24)]
    public int m_DayEndHour; 

    [Range(0, 24), InspectorName("Час рассвета")]
    public int m_DawnHour = 6; 

    [Range(0, 24), InspectorName("Час заката")]
    public int m_SundownHour = 18; 

    public float m_WTFDelay = 10;

    [InspectorName("Время проверки характеристики и рапорта")]
    public GameTime ReportCheckTime = new GameTime { seconds = 3600 };

    [InspectorName("Иконка поломки")]
    public Image m_BrokeIcon;

    [InspectorName("WTF иконка")]
    public Sprite m_WTFIcon;

    

    /// <summary>
    /// Game seconds that pass per real second.
    /// </summary>
    public float timeKoefficient
    {
        get
        {
            // The int 86400 is divided by a float, so the division is float: with dayLenght 3 it
            // is 86400 / 180 = 480.
            return 24*3600 / (dayLenght * 60);
        }
    }

    /// <summary>
    /// Returns the first variable whose name matches exactly, so with duplicate names the earlier
    /// entry wins.
    /// </summary>
    public float FindDialogueVar(string name)
    {
        var dialogueVar = DialogueVariables.FirstOrDefault(v => v.name == name);
        // A missing name gives -1, which cannot be told apart from a stored value of -1.
        return dialogueVar == null ? -1f : dialogueVar.GetValue();
    }

    [InspectorName("Действие проверки шантажа")]
    public readonly NPCCheckBlackmailAction CheckBlackmailAction;

    [InspectorMargin(8)]
    [InspectorName("Плата за лечение")]
    public readonly List<int> _HealthCost;

    [InspectorName("Лимит краж")]
    public readonly List<int> _StealLimit;

    [InspectorName("Коэффициент продажи")]
    public readonly List<int> _PriceCoef;

    [InspectorName("Коэффициент покупки запрещёнки")]
    public readonly List<int> _ForbiddenPriceCoef;

    [InspectorName("Коэффициент продажи запрещёнки")]
    public readonly List<float> _ForbiddenPriceCoefPlayer;

    [InspectorName("Награда за собранную в досье информацию")]
    public readonly List<int> _InfoReward;

    [InspectorName("Наказание за неверный рапорт")]
    public readonly List<int> _ReportPenalty;

    [InspectorName("Награда за верный рапорт")]
    public readonly List<int> _ReportAward;

    [InspectorName("Наказание за неверную характеристику")]
    public readonly List<int> _CharacteristicPenalty;

    [InspectorName("Награда за верную характеристику")]
    public readonly List<int> _CharacteristicAward;

    [InspectorName("Коэффициент за каждую информацию в характеристике")]
    public readonly List<int> _CharacteristicAwardCoefficient;

    [InspectorName("Плата за шантаж")]
    public readonly List<InventoryItemMoney> _BlackmailPaidItem;

    /// <summary>
    /// Each of these properties returns the current mode's entry from its list, with the same range
    /// rule as CURRENT_MODE.
    /// </summary>
    public int HealthCost
    {
        get
        {
            return _HealthCost[CURRENT_MODE];
        }
    }

    public int StealLimit
    {
        get
        {
            return _StealLimit[CURRENT_MODE];
        }
    }

    public int PriceCoef
    {
        get
        {
            return _PriceCoef[CURRENT_MODE];
        }
    }

    public int ForbiddenPriceCoef
    {
        get
        {
            return _ForbiddenPriceCoef[CURRENT_MODE];
        }
    }

    public float ForbiddenPriceCoefPlayer
    {
        get
        {
            return _ForbiddenPriceCoefPlayer[CURRENT_MODE];
        }
    }

    public int InfoReward
    {
        get
        {
            return _InfoReward[CURRENT_MODE];
        }
    }

    public int ReportPenalty
    {
        get
        {
            return _ReportPenalty[CURRENT_MODE];
        }
    }

    public int ReportAward
    {
        get
        {
            return _ReportAward[CURRENT_MODE];
        }
    }

    public int CharacteristicPenalty
    {
        get
        {
            return _CharacteristicPenalty[CURRENT_MODE];
        }
    }

    public int CharacteristicAward
    {
        get
        {
            return _CharacteristicAward[CURRENT_MODE];
        }
    }

    public int CharacteristicAwardCoefficient
    {
        get
        {
            return _CharacteristicAwardCoefficient[CURRENT_MODE];
        }
    }

    public InventoryItemMoney BlackmailPaidItem
    {
        get
        {
            return _BlackmailPaidItem[CURRENT_MODE];
        }
    }

    /// <summary>
    /// Start money depends on the chapter, with initalMoney as the default.
    /// </summary>
    public int InitalMoney
    {
        get
        {
            return Misc.GetChapterValue(initalMoney, chaptersInitialMoney);
        }
    }

    public int InitialStatePoints
    {
        get
        {
            return Misc.GetChapterValue(initialStatePoints, chaptersInitialStatePoints);
        }
    }

    public int StartMonth
    {
        get
        {
            return Misc.GetChapterValue(startMonth, chaptersStartMonth);
        }
    }

    public int StartDay
    {
        get
        {
            return Misc.GetChapterValue(startDay, chaptersStartDay);
        }
    }

    public readonly ShopItems m_ShopItems;

	public readonly NPCTypesSettings m_NpcTypes;

    public InventoryItemsList GeneratedAllItems;

    #endregion

    #region NPCActions

    [InspectorHeader("Глобальные NPCActions")]
    [InspectorName("Действие на починку")]
    [InspectorMargin(8)]
    public NPCAction m_RepairedAction;

    [InspectorName("Осмотреть")]
    public NPCAction m_SeeIt;

    [InspectorName("Открыть дверь")]
    public NPCAction m_OpenDoorAction;

    [InspectorName("Ругаться на игрока")]
    public NPCAction m_OffenceAction;

    [InspectorName("Ненависть на игрока")]
    public NPCAction m_HatePlayer;

    /// <summary>
    /// A shared pool of actions for dialogues, kept apart from the single named actions around it.
    /// </summary>
    [InspectorName("Экшены для диалогов")]
    public NPCAction[] m_DialogueActions;

    [InspectorName("Выезд из квартиры")]
    public NPCAction m_MoveOutAction;

    [InspectorName("Выезд из квартиры (социальный)")]
    public NPCAction m_MoveOutSocialAction;

    [InspectorName("Скорбь по ушедшим")]
    public NPCAction m_CryAction;

    [InspectorName("Ждем полицейских")]
    public NPCAction m_WaitCops;

    [InspectorName("Обнаружил пропажу")]
    public NPCAction m_SearchSomething;

    [InspectorName("Что то случилось")]
    public NPCAction m_What;
    #endregion
    
    #region звуки

    [InspectorHeader("Звуки дверей")]
    [InspectorMargin(8)]
    [InspectorName("Open")]
    public readonly ActionAudioSettings DoorOpen;
    [InspectorName("Close")]
    public readonly ActionAudioSettings DoorClose;

    #endregion

    /// <summary>
    /// Searched by name in FindDialogueVar.
    /// </summary>
    [InspectorMargin(8)]
    public readonly List<DialogueVar> DialogueVariables;
}
