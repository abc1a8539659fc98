/*
 * Builds a form that describes one roomer and passes the result to the report checker. Show
 * creates and registers the window. Init fills the dropdowns from roomers that have a numbered
 * apartment and wires every control to UpdateState, which enables sending only when every field is
 * chosen and at least one interest has been dropped in. Interests arrive by drag and drop into
 * m_Interests. The family dropdown is rebuilt whenever the chosen roomer changes, so a roomer
 * cannot be picked as their own family member. m_Npcs stays index-aligned with the family options
 * so that Send can read it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CharacteristicsWindow : DropHandler<DossierInterest>
{
    public Text m_Department;
    public DropdownEx m_NpcList;
    public DropdownEx m_ApartmentList;
    public Toggle m_Male;
    public Toggle m_Female;
    public DropdownEx m_FamilyList;
    public DropdownEx m_JobsList;
    public ListView m_InterestsList;
    public Button m_SendButton;
    public Outline m_SelectEffect;
    public GameObject m_DropText;
    public Text m_AwardText;
    public WindowOutline m_WindowOutline;
    private Npc m_Npc;
    private ObservableList<DossierInterest> m_Interests = new ObservableList<DossierInterest>();

    /// <summary>
    /// Runs parallel to the family dropdown: option index v (v &gt;= 1) maps to m_Npcs[v - 1], and
    /// entry 0 is always the null placeholder added on each rebuild.
    /// </summary>
    private System.Collections.Generic.List<Npc> m_Npcs = new System.Collections.Generic.List<Npc>();
    /// <summary>
    /// Holds jobs in the order their options were appended, and Send reads it at m_JobsList.value -
    /// 1.
    /// </summary>
    private System.Collections.Generic.List<Job> m_JobsData = new System.Collections.Generic.List<Job>();
    /// <summary>
    /// Snapshot of the family dropdown's options as set on the prefab, so each rebuild can restore
    /// them before adding roomers.
    /// </summary>
    private System.Collections.Generic.List<string> m_StartFamilyList = new System.Collections.Generic.List<string>();

    public static GameObject Show(Transform parent, GameObject prefab)
    {
        GameObject newObject = Instantiate(prefab);

        newObject.transform.SetParent(parent, false);
        // The parent is set without keeping the world position, then the prefab's world position
        // is copied so the clone lands where the template sits.
        newObject.transform.position = prefab.transform.position;
        newObject.transform.localScale = Vector3.one;

        newObject.SetActive(true);

        CharacteristicsWindow window = newObject.GetComponent<CharacteristicsWindow>();
        newObject.GetComponent<CloseableWindow>().AddToStack();
        window.Init();

        // Taking the prefab's sibling index puts the clone at the template's place in draw order.
        newObject.transform.SetSiblingIndex(prefab.transform.GetSiblingIndex());

        GuiManager.instance.ClearCurrent();
        GuiManager.instance.SelectFirst(GuiManager.FocusState.Middle, false, true);
        return newObject;
    }

    private void Init()
    {
        // This must run before UpdateFamilyList, which clears the options this snapshot is taken
        // from.
        m_StartFamilyList.AddRange(m_FamilyList.options.Select(data => data.text));
        UpdateFamilyList(null);

        m_InterestsList.SetDataSource<DossierInterestView, DossierInterest>(m_Interests, (view, i) => view.Init(i, true), false);
        // Sets the Send button's initial state before any listener is attached.
        UpdateState(0);
        Npc[] npcs = GetNpcs();

        m_NpcList.options.AddRange(npcs.Select(npc => new DropdownEx.OptionData(npc.GetName())));

        // Distinct keeps one option per job even when several roomers share it, and the option
        // list and m_JobsData grow together so their indices stay matched.
        npcs.Select(n => n.Job).Distinct().Modify(job =>
        {
            m_JobsList.options.Add(new DropdownEx.OptionData(LC.T(job.SreId, false)));
            m_JobsData.Add(job);
        });

        // This is registered before UpdateState, so the family selection is adjusted before the
        // send check reads it.
        m_NpcList.onValueChanged.AddListener(ResetFamilyListValue);
        m_NpcList.onValueChanged.AddListener(UpdateState);
        m_ApartmentList.onValueChanged.AddListener(UpdateState);
        m_FamilyList.onValueChanged.AddListener(UpdateState);
        m_JobsList.onValueChanged.AddListener(UpdateState);

        m_Male.onValueChanged.AddListener(v => UpdateState(0));
        m_Female.onValueChanged.AddListener(v => UpdateState(0));
        m_Interests.ChangedEventT += (e, objects) => UpdateState(0);

        GuiManager.instance.FocusCenter(m_WindowOutline, true, true);
    }

    public void UpdateState(int val)
    {
        m_SendButton.interactable = m_NpcList.value > 0 && m_ApartmentList.value > 0 && m_FamilyList.value > 0 && m_JobsList.value > 0 && m_Interests.Count > 0 && (m_Male.isOn || m_Female.isOn);
    }

    private void ResetFamilyListValue(int val)
    {
        // Matches the selected option's text against display names. Text that matches no roomer,
        // such as a placeholder, leaves m_Npc null, and duplicate names resolve to the first
        // roomer.
        m_Npc = GetNpcs().FirstOrDefault(n => n.GetName() == m_NpcList.options[m_NpcList.value].text);

        // Remembers the family member chosen under the old list so it can be selected again after
        // the rebuild.
        var familyNpc = m_FamilyList.value == 0 ? null : m_Npcs[m_FamilyList.value - 1];
        if (m_Npc == familyNpc)
        {
            m_FamilyList.value = 0;
        }
        UpdateFamilyList(m_Npc);

        // Example: if the newly chosen roomer was the family pick, the rebuilt list no longer
        // contains them, FindIndex returns -1 and the value becomes 0. Otherwise the same roomer
        // is found at their new index.
        m_FamilyList.value = familyNpc == null ? 0 : (m_Npcs.FindIndex(n => n == familyNpc) + 1);
        // The caption is written directly so it matches the value set just above.
        m_FamilyList.captionText.text = m_FamilyList.options[m_FamilyList.value].text;
    }

    private void UpdateFamilyList(Npc npc)
    {
        m_Npcs.Clear();
        m_Npcs.Add(null);

        m_FamilyList.options.Clear();
        m_FamilyList.options.AddRange(m_StartFamilyList.Select(text => new DropdownEx.OptionData(text)));

        foreach (Npc n in GetNpcs())
        {
            if (!n.Equals(npc))
            {
                // Each option is the roomer's localized name inserted into a localized format
                // string.
                string fullName = string.Format(LC.T(13645), LC.T(n.GetName(), false));
                m_FamilyList.options.Add(new DropdownEx.OptionData(fullName));
                m_Npcs.Add(n);
            }
        }
    }

    public void Close()
    {
        GetComponent<CloseableWindow>().RemoveFromStack();
        Destroy(this.gameObject);
        GuiManager.instance.CloseMiddle();
    }

    public void Send()
    {
        // Send relies on UpdateState having required every dropdown value to be above 0, which
        // keeps the value - 1 lookups in range. Family option 1 maps to the null entry of m_Npcs.
        Characteristic characteristic = new Characteristic(this.m_Npc, this.m_Department.text, this.m_ApartmentList.value, this.m_Male.isOn ? NPCData.NPCGender.Man : NPCData.NPCGender.Woman, this.m_Npcs[this.m_FamilyList.value - 1], m_JobsData[this.m_JobsList.value - 1], this.m_Interests.ToArray());
        BehaviourSingleton<ReportChecker>.instance.AddCharacteristics(characteristic);
        this.Close();
        BehaviourSingleton<Book>.instance.OpenReportResultsPage();
        BehaviourSingleton<Book>.instance.Show(true);
    }

    protected override void OnDrop(DossierInterest item)
    {
        // New interests go to the top of the list, and the list's change event reruns UpdateState.
        // The award text follows the new count.
        this.m_Interests.Insert(0, item);
        this.m_AwardText.text = Characteristic.CalculateAward(this.m_Interests.Count).ToString();
    }

    protected override bool CanDrop(DossierInterest item)
    {
        // Rejects an interest that is already used in a characteristic or already in this list.
        return !item.usedInCharacteristic && !m_Interests.Contains(item);
    }

    protected override void OnDragEnter()
    {
        // The highlight turns on only for an item that would be accepted.
        if (this.CanDrop(DropHandler<DossierInterest>.draggingItem))
        {
            this.m_SelectEffect.enabled = true;
        }
    }

    protected override void OnDragExit()
    {
        this.m_SelectEffect.enabled = false;
    }

    private void Update()
    {
        // The drop hint shows only while no interest has been added.
        this.m_DropText.SetActive(m_Interests.Count == 0);

        if (InputService.action.Action3.WasPressed)
        {
            // Action3 submits only when Send would be allowed, while Action4 closes the window
            // regardless.
            if (m_SendButton.interactable)
                Send();
        }
        else if (InputService.action.Action4.WasPressed)
        {
            Close();
        }
    }

    private Npc[] GetNpcs()
    {
        // Leaves out roomers with no apartment or with apartment number 0.
        return Apartment.GetAllRoomers().Where(r => r.apartment != null && r.apartment.number != 0).ToArray();
    }
}
