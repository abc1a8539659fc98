/*
 * Tracks outgoing reports, characteristics and blackmail attempts as ReportResult entries, kept
 * newest first, and settles them over later frames. The Add methods create a pending entry. Update
 * handles each entry once, either completing it directly or handing it to the police or an NPC
 * action; a callback or a later CheckBlackmail call then completes it. Every completion goes
 * through OnCheckComplete. The list and both counters pass through SaveLoadManager, and
 * ReportResult.OnSave and its queue constructor use a matching field order.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public sealed class ReportChecker : BehaviourSingleton<ReportChecker>, SaveLoadHandler
{	
	public Badge.Controller unread;

	private ObservableList<ReportResult> m_Results = new ObservableList<ReportResult>();

	public event Action<string, string> AddReportEvent;
	public event Action<ReportResult> CheckResultEvent;

	private void Awake() {
		// Registers this object so its OnSave and OnLoad take part in saving and loading.
		SaveLoadManager.Handle(this);
	}

	/// <summary>
	/// Order is the contract with OnLoad: both counters, then the entry count, then each entry's
	/// own fields.
	/// </summary>
	void SaveLoadHandler.OnSave(Queue<object> data) {
		data.Enqueue(reportNumber);
		data.Enqueue(characteristicNumber);
		data.Enqueue(m_Results.Count);
		foreach (var r in m_Results) {
			r.OnSave(data);
		}
	}

	void SaveLoadHandler.OnLoad(Queue<object> data) { 
		reportNumber = (int)data.Dequeue();
		characteristicNumber = (int)data.Dequeue();
		int count = (int)data.Dequeue();
		// Restored entries keep Processed false, so incomplete ones are handled again by Update
		// once loading finishes.
		while (count-- > 0) {
			m_Results.Add(new ReportResult(data, unread));
		}
	}

	string SaveLoadHandler.HandlerID() {
		return SaveLoadManager.GetUID(this.gameObject);
	}

	public int reportNumber
	{
		get;
		private set;
	}
	
	public int characteristicNumber
	{
		get;
		private set;
	}

	/// <summary>
	/// False while the NPC has an incomplete report, so callers can hold back a second open report
	/// for the same NPC.
	/// </summary>
	public bool AvailableForRaport(Npc npc) {
		foreach (var r in m_Results) {
			if (r.Type == ReportResult.RaportType.Raport && r.npc == npc && !r.Complete) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Matches any entry type, finished or not, whose evidence list contains the string for that
	/// NPC.
	/// </summary>
	public bool HasBlackmailOrReport(Npc npc, string evidence) {
		foreach (var r in m_Results) {
			if (r.npc == npc && r.evidences.Any(e => e == evidence)) {
				return true;
			}
		}
		return false;
	}

	//Outgoing reports
	public void AddRaport(Raport raport){
		if (AddReportEvent != null) {
			AddReportEvent(raport.department,LC.T(603));
		}
		// Pre-increment numbers reports from 1; Insert(0) keeps the newest entry first.
		var result = raport.Check(++reportNumber, unread);
		m_Results.Insert(0, result);
	}

	public IObservableCollection<ReportResult> reportResults {
		get {
			return m_Results;
		}
	}
	
	public void AddCharacteristics(Characteristic c){
		if (AddReportEvent != null) {
			AddReportEvent(c.department,LC.T(604));
		}
		var result = c.Check(++characteristicNumber, unread);
		m_Results.Insert(0, result);
	}

	//blackmail
	public void AddBlackmail(Npc npc, string[] evidences, bool correct = false) {
		// Blackmail entries carry number 0, an empty department and message, and the current game
		// time; correct becomes Success, which Update later passes to the NPC action.
		var result = new ReportResult(0, correct, npc, string.Empty, string.Empty, BehaviourSingleton<TimeManager>.instance.DateTime, npc.apartment.number, ReportResult.RaportType.Blackmail, evidences);
		m_Results.Insert(0, result);
	}
	public void CheckBlackmail(Npc npc, bool success, bool all = false) {
		// Selects still-pending blackmail entries for the NPC by save UID; without all, only the
		// first one, which is the newest, is settled.
		var rs = from r in m_Results where r.Type == ReportResult.RaportType.Blackmail && r.Pending && r.NpcId == SaveLoadManager.GetUID(npc.gameObject) select r;
		if (!all) {
			rs = rs.Take(1);
		}
		rs.Modify(r => {
			r.Success = success;
			OnCheckComplete(r);
		});
	}


	void Update () {
		if (SaveLoadManager.IsLoadInProgress) return;

		for (int i = 0; i < m_Results.Count; ++i) {
			var r = m_Results[i];
			// Processed makes each entry handled at most once per session; completion may happen
			// here or later through a callback.
			if (r.Processed || r.Complete) continue;
			r.Processed = true;
			
			if (r.Type == ReportResult.RaportType.Blackmail) {
				// Uses a random crafted item from the NPC's data, or the default paid item when
				// that gives null; the entry stays pending until CheckBlackmail.
				var craftedItem = r.npc.Data.BlackmailCraftedItems.RandomElement();
				var item = craftedItem != null ? craftedItem : BalanceSingleton<GameSettings>.instance.BlackmailPaidItem;
				var action = BalanceSingleton<GameSettings>.instance.CheckBlackmailAction.InstantiateWithUniqueName();
				action.PayItem = item;
				action.WayPoints = new GameObject[] { r.npc.apartment.m_Blackmail.GetComponentsInChildren<WayPoint>()[0].gameObject };
				action.CorrectBlackmail = r.Success;
				r.npc.ForceApplyAction(action);
			}
			
			else if (r.Type == ReportResult.RaportType.Characteristic) {
				if (r.Success) {
					BehaviourSingleton<QuestManager>.instance.InvokeCondition<SendCharacteristicCondition>(r.npc, r.evidences, -1);
				}
				OnCheckComplete(r);
			}

			else if (r.Type == ReportResult.RaportType.Raport) {
				if (r.Success) {
					if (r.HasActions) {
						BehaviourSingleton<QuestManager>.instance.InvokeCondition<SendReportCondition>(r.npc, r.evidences, SendReportCondition.ReportState.Send);
						// NPCs with a Dealer component get StartArrest, others StartArrestOnly; in
						// both cases the arrest outcome, not the earlier check, sets Success.
						PoliceCall callRef = r.npc.GetComponent<Dealer>() ?
							BehaviourSingleton<Police>.instance.StartArrest(r.npc)
							: BehaviourSingleton<Police>.instance.StartArrestOnly(r.npc);
						callRef.CompleteCallback += (PoliceCall c) => {
							// A cancelled police call turns the report into a failure.
							r.Success = !c.Cancelled;
							OnCheckComplete(r);
                            BehaviourSingleton<QuestManager>.instance.InvokeCondition<SendReportCondition>(r.npc, r.evidences,
                                r.Success ? SendReportCondition.ReportState.Success : SendReportCondition.ReportState.Fail);
						};
					}
					else {
						// Evidence ids become items for the police search, whose outcome arrives
						// through GeneratePunishment.
						InventoryItemBase[] items = new InventoryItemBase[r.evidences.Count()];
						for (int j = 0; j < r.evidences.Count(); ++j) {
							items[j] = InventoryItemBase.FindItem(r.evidences[j]);
						}
						BehaviourSingleton<QuestManager>.instance.InvokeCondition<SendReportCondition>(r.npc, r.evidences, SendReportCondition.ReportState.Send);
						BehaviourSingleton<Police>.instance.StartReportSearch(r.apartment, r.npc, items, GeneratePunishment(r));
					}
				}
				else {
                    BehaviourSingleton<QuestManager>.instance.InvokeCondition<SendReportCondition>(r.npc, r.evidences, SendReportCondition.ReportState.Fail);
					OnCheckComplete(r);
				}
			}
		}
	}

	/// <summary>
	/// Pending goes false before the event fires, so listeners see the settled state.
	/// </summary>
	private void OnCheckComplete(ReportResult r) {
		r.Pending = false;
		if (CheckResultEvent != null) {
			CheckResultEvent(r);
		}

		switch (r.Type) {
		case ReportResult.RaportType.Raport:
			// Reports add ReportAward on success or subtract ReportPenalty; characteristics scale
			// the award with evidence count; blackmail changes no funds.
			BehaviourSingleton<Funds>.instance.AddReportMoney(r.Success ? BalanceSingleton<GameSettings>.instance.ReportAward : -BalanceSingleton<GameSettings>.instance.ReportPenalty);
			break;
		case ReportResult.RaportType.Characteristic:
			BehaviourSingleton<Funds>.instance.AddCharacteristicMoney(r.Success ? Characteristic.CalculateAward(r.evidences.Length) : -BalanceSingleton<GameSettings>.instance.CharacteristicPenalty);
			break;
		default:
			break;
		}
		
		r.Complete = true;
		// Attaches a child badge under the checker's unread badge, passing true, the flag that
		// OnSave later stores from unread.shown.
		r.unread = new Badge.Controller(unread, true);
	}

	/// <summary>
	/// Builds the police search callback: it records the outcome and punishment, completes the
	/// entry, then fires the quest condition with Success or Fail.
	/// </summary>
	Action<bool, ReportResult.NpcPunishment> GeneratePunishment(ReportResult reportResult) {
		return (bool res, ReportResult.NpcPunishment np) => {
			reportResult.OnPoliceChecking(res, np);
			OnCheckComplete(reportResult);

            BehaviourSingleton<QuestManager>.instance.InvokeCondition<SendReportCondition>(reportResult.npc, reportResult.evidences,
                res ? SendReportCondition.ReportState.Success : SendReportCondition.ReportState.Fail);
		};
	}
}

public sealed class ReportResult {
	public enum RaportType {
		Raport,
		Characteristic,
		Blackmail,
	}

	public enum NpcPunishment {
		None,
		Arrest,
		Penalty,
	}
	
	public RaportType Type;
	public int Number;
	public bool Success;
	public bool Pending;
	public string NpcId;
	public string Department;
	public string Date;
	public int ApartmentNum;
	private string m_Message;
	
	public bool HasActions;
	public bool Processed = false;
	public bool Complete = false;
	public string[] Evidences;
	public NpcPunishment Punishment = NpcPunishment.None;
	
	public string NpcName {
		get { return npc.GetName(); }
	}
	public string Message {
		get {
			// Localizes each space-separated token and joins the results with no separator, so "a
			// b" becomes LC.T("a", false) + LC.T("b", false).
			return m_Message.Split(' ').Select(n => LC.T(n, false)).Aggregate((n1, n2) => { return n1 + n2; });
		}
	}
	
	private Npc m_Npc = null;
	public Npc npc {
		get {
			return m_Npc;
		}
	}

	public Apartment apartment {
		get {
			// ApartmentNum indexes GetAllApartments, so it must stay within that list.
			return Apartment.GetAllApartments()[ApartmentNum];
		}
	}

	public string[] evidences {
		get { return Evidences; }
	}

	public string shortMessage {
		get {
			int id = 0;
			switch (Type) {
			case RaportType.Blackmail:
				id = 824;
				break;
			case RaportType.Characteristic:
				id = 598;
				break;
			case RaportType.Raport:
				id = 823;
				break;
			}
			// Each type picks its own text id, whose format takes the NPC name.
			return string.Format(LC.T(id), npc.GetName());
		}
	}

	public Badge.Controller unread;

	static Func<string, string> byn;
	static Func<string, string, string> byo;
	public ReportResult () {
	}

	public ReportResult(int num, bool success, Npc npc, string department, string message, DateTime date, int apartmentNum, RaportType type)
		: this (num, success, npc, department, message, date, apartmentNum, type, new string[]{}) {
	}

	public ReportResult(int num, bool success, Npc npc, string department, string message, DateTime date, int apartmentNum, RaportType type, string[] evidences, NpcPunishment _punishment = NpcPunishment.None, bool hasActions = false) {
		// New entries start pending, unprocessed and incomplete; NpcId keeps the NPC's save UID so
		// a load can find the NPC again.
		Pending = true;
		Number = num;
		Success = success;
		NpcId = SaveLoadManager.GetUID(npc.gameObject);
		Department = department;
		m_Message = message;
		Date = Misc.ToString(date, false);
		ApartmentNum = apartmentNum;
		Type = type;
		HasActions = hasActions;
		Processed = false;
		Complete = false;
		Punishment = _punishment;
		Evidences = evidences;
		m_Npc = npc;
	}

	/// <summary>
	/// Reads fields in the exact order OnSave writes them, so a change to one must be made in the
	/// other.
	/// </summary>
	public ReportResult(Queue<object> data, Badge.Controller parent) {
		Number = (int)data.Dequeue();
		Success = (bool)data.Dequeue();
		NpcId = (string)data.Dequeue();
		Department = (string)data.Dequeue();
		m_Message = (string)data.Dequeue();
		Date = (string)data.Dequeue();
		ApartmentNum = (int)data.Dequeue();
		Type = (RaportType)(int)data.Dequeue();
		HasActions = (bool)data.Dequeue();
		Processed = false;
		Complete = (bool)data.Dequeue();
		Punishment = (NpcPunishment)(int)data.Dequeue();
		Evidences = (string[])data.Dequeue();
		bool wasRead = (bool)data.Dequeue();
		if (Complete) {
			unread = new Badge.Controller(parent, wasRead);
		}
		Pending = !Complete;
		// Rebinds the NPC by UID among scene objects; npc is null when none matches.
		m_Npc = Misc.GetAllObjectsInScene<Npc>().FirstOrDefault(n => SaveLoadManager.GetUID(n.gameObject) == NpcId);
	}

	public void OnPoliceChecking(bool success, NpcPunishment _punishment = NpcPunishment.None) {
		Success = success;
		Punishment = _punishment;
	}

	public void OnSave(Queue<object> data) {
		data.Enqueue(Number);
		data.Enqueue(Success);
		data.Enqueue(NpcId);
		data.Enqueue(Department);
		data.Enqueue(m_Message);
		data.Enqueue(Date);
		data.Enqueue(ApartmentNum);
		data.Enqueue(Type);
		data.Enqueue(HasActions);
		data.Enqueue(Complete);
		data.Enqueue(Punishment);
		data.Enqueue(Evidences);
		// Short-circuits, so unread, which is set only for completed entries, is read only when
		// Complete is true.
		data.Enqueue(Complete && unread.shown);
	}
}
