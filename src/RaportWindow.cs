/*
 * Report form window that accepts dropped dossier items and offers four dropdowns: roomer,
 * apartment, directive and date. Show clones it from a prefab and calls Init, which fills the
 * options and wires every dropdown and the item list to UpdateState. UpdateState enables Send only
 * when all four dropdowns and the item list are filled. Send closes the window, builds a Raport
 * from the selections and hands it to ReportChecker. Cancelling with Close(false) instead returns
 * the dropped items to each npc's dossier.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class RaportWindow : DropHandler<DossierItem>
{
	public Text m_Title;
	public Text m_Department;
	public DropdownEx m_NpcList;
	public DropdownEx m_ApartmentsList;
	public DropdownEx m_DirectivesList;
	public DropdownEx m_DatesList;
	public ListView m_ItemsList;
	public Button m_SendButton;
	public Outline m_SelectEffect;
	public GameObject m_DropText;
	public WindowOutline m_WindowOutline;

	ObservableList<DossierItem> m_Items = new ObservableList<DossierItem>();

	public static GameObject Show(Transform parent, GameObject prefab)
	{
		var go = GameObject.Instantiate(prefab);
		go.transform.SetParent(parent, false);
		// The clone takes the prefab's world position and sibling index, so it appears where the
		// prefab is laid out.
		go.transform.position = prefab.transform.position;
		go.transform.localScale = Vector3.one;
		go.SetActive(true);
		go.GetComponent<RaportWindow>().Init();
		go.transform.SetSiblingIndex(prefab.transform.GetSiblingIndex());

		// Устанавливаем это окно в стэк закрывающихся окон
		go.GetComponent<CloseableWindow>().AddToStack();

		GuiManager.instance.ClearCurrent();
		GuiManager.instance.SelectFirst(GuiManager.FocusState.Middle, false, true);

		return go;
	}

	void Init()
	{
		// The title number is reportNumber + 1, e.g. a reportNumber of 2 gives report 3.
		m_Title.text = string.Format(LC.T(589), BehaviourSingleton<ReportChecker>.instance.reportNumber + 1);
		
		foreach(Directive d in BehaviourSingleton<Directives>.instance.publishedDirectives)
		{
			m_DirectivesList.options.Add(new DropdownEx.OptionData(d.number.ToString()));
			DropdownEx.OptionData date = new DropdownEx.OptionData(Misc.ToString(d.Date));
			// Several directives can share a date, so a date is added only if the list does not
			// already contain an equal option.
			if (!m_DatesList.options.Contains(date))
			{
				m_DatesList.options.Add(date);
			}
		}

		m_ItemsList.SetDataSource<DossierForbiddenItemView, DossierItem>(m_Items, delegate(DossierForbiddenItemView view, DossierItem item) {
			view.Init(item);
		});

		// Runs once before the listeners are attached, so Send starts disabled.
		UpdateState(0);

		m_NpcList.options.AddRange(Apartment.GetAllRoomers().Where(n => BehaviourSingleton<ReportChecker>.instance.AvailableForRaport(n)).Select(npc => new DropdownEx.OptionData(npc.GetName())));

		m_NpcList.onValueChanged.AddListener(UpdateState);
		m_ApartmentsList.onValueChanged.AddListener(UpdateState);
		m_DirectivesList.onValueChanged.AddListener(UpdateState);
		m_DatesList.onValueChanged.AddListener(UpdateState);
		// Every drop or removal re-checks readiness, so Send tracks the item count.
		m_Items.ChangedEventT += delegate(ObservableCollectionEvent _e, DossierItem[] _items) {	
			UpdateState(0);
		};
		
		GuiManager.instance.FocusCenter(m_WindowOutline, true, true);
	}

	public void UpdateState(int val)
	{
		// Index 0 in a dropdown counts as no choice, so each value must be above zero. Send relies
		// on this when it subtracts 1 from the apartment index.
		bool ready = m_NpcList.value > 0 && 
					 m_ApartmentsList.value > 0 && 
					 m_DirectivesList.value > 0 &&
					 m_DatesList.value > 0 && 
					 m_Items.Count > 0;

		m_SendButton.interactable = ready;

		if (ready)
		{
			WorktableTutorial.instance.EnableStep(WorktableTutorial.Steps.ReportSend);
		}
		else
		{
			WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.ReportSend);
		}
	}

	public void Close(bool ok)
	{
		// On cancel each dropped item goes back to its npc's dossier. On send the items go into
		// the Raport instead.
		if (!ok)
			Misc.Modify(m_Items, it => BehaviourSingleton<Dossier>.instance.GetDossier(it.Npc).Add(it));

		GetComponent<CloseableWindow>().RemoveFromStack();
		Destroy(gameObject);

		GuiManager.instance.CloseMiddle();
	}

	public void Send()
	{
		// Destroy is deferred to the end of the frame, so the dropdown and item fields read below
		// still hold their values.
		Close(true);
		
		Npc npc = null;
		
		// The roomer is matched by display name, and the first match wins.
		npc = Apartment.GetAllRoomers().First(n => n.GetName() == m_NpcList.options[m_NpcList.value].text);

		// The apartment index is shifted down by one, e.g. dropdown value 3 becomes apartment 2.
		// The directive number is parsed back from the caption text that Init filled.
		Raport raport = new Raport(npc, m_Department.text, m_ApartmentsList.value - 1,
		                      int.Parse(m_DirectivesList.captionText.text),
		                      m_DatesList.captionText.text, m_Items.ToArray());
		
		BehaviourSingleton<ReportChecker>.instance.AddRaport(raport);

		WorktableTutorial.instance.DisableStep(WorktableTutorial.Steps.ReportSend);

		BehaviourSingleton<Book>.instance.OpenReportResultsPage();
		BehaviourSingleton<Book>.instance.Show(true);
	}

	protected override void OnDrop(DossierItem item)
	{
		// Newest item goes first. Inserting raises ChangedEventT, which runs UpdateState.
		m_Items.Insert(0, item);
	}

	protected override bool CanDrop(DossierItem item)
	{
		// The same item cannot be dropped twice.
		return m_Items.IndexOf(item) == -1;
	}

	protected override void OnDragEnter()
	{
		if (CanDrop(DropHandler<DossierItem>.draggingItem))
		{
			m_SelectEffect.enabled = true;
		}
	}

	protected override void OnDragExit()
	{
		m_SelectEffect.enabled = false;
	}

	void Update()
	{
		m_DropText.SetActive(m_Items.Count == 0);

		// Action3 sends only when the Send button is enabled, and Action4 cancels.
		if (InputService.action.Action3.WasPressed)
		{
			if (m_SendButton.interactable)
			{
				Send();
			}
		}
		else if (InputService.action.Action4.WasPressed)
		{
			Close(false);
		}
	}
}
