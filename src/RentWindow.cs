/*
 * Renting dialog. Each time it is enabled, it lists every ad from NPCRespawnController as a
 * RentWindowItem. Renting removes the chosen ad, marks it rented and rents the apartment given to
 * Show to the scene Npcs whose data appear in that ad. NpcRentInfoView fills one tenant card in an
 * ad.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class NpcRentInfoView : MonoBehaviour
{
	public Text Name;
	public Text Job;
	public Text About;
	public Image Photo;
	public void Init(NPCData data)
	{
		Name.text    = data.GetName();
		// Gives, e.g., the job name and a period, then a new line with the localized age label and
		// the age.
		Job.text     = string.Format("{0}.{1}{2} {3}", LC.T(data.Job.SreId), System.Environment.NewLine, LC.T(281), data.Age);
		About.text   = LC.T(data.RentDescription);
		Photo.sprite = data.Photo;
	}
}

public class RentWindow : MonoBehaviour
{
	public ValuesList Ads;
	public Button RentButton;
	public Color NormalTextColor;
	public Color DisabledTextColor;
	public GameObject EmptyMessage;
	public WindowOutline m_WindowOutline;

	Apartment m_Apartment;

	public void Show(Apartment apartment)
	{
		m_Apartment = apartment;

		gameObject.SetActive(true);
		GuiManager.instance.FocusCenter(m_WindowOutline, true, true);
		GetComponent<CloseableWindow>().AddToStack();
	}

	public void Close()
	{
		gameObject.SetActive(false);
		GuiManager.instance.CloseMiddle(m_WindowOutline);
		GetComponent<CloseableWindow>().RemoveFromStack();
	}

	public void OnRentButtonPressed()
	{
		// With no ads the button does nothing beyond refreshing its own state.
		if (Ads.valuesCount > 0)
		{
			NpcAd ad = Ads.currentObject.GetComponent<RentWindowItem>().Ad;
			BehaviourSingleton<NPCRespawnController>.instance.RemFromList(ad);
			ad.rented = true;

			// Only Npcs present in the scene whose Data is listed in the ad move in.
			IEnumerable<Npc> npcs = Misc.GetAllObjectsInScene<Npc>().Where(npc => ad.Data.Contains(npc.Data));

			m_Apartment.Rent(npcs.ToArray());
			Close();
		}

		UpdateRentButton();
	}

	void UpdateRentButton()
	{
		bool enabled = Ads.valuesCount > 0;
		RentButton.interactable = enabled;
		RentButton.GetComponentInChildren<Text>().color = enabled ? NormalTextColor : DisabledTextColor;
	}

	void OnEnable()
	{
		// The list is rebuilt on every enable, so removed or new ads show up the next time the
		// window opens.
		Ads.ClearValues();
		foreach (NpcAd ad in BehaviourSingleton<NPCRespawnController>.instance.ads)
		{ 
			Ads.AddPrefabElement().GetComponent<RentWindowItem>().Init(ad);
		}

		EmptyMessage.SetActive(Ads.valuesCount == 0);

		UpdateRentButton();
	}

	void LateUpdate()
	{
		// Action1 goes through the same empty-list check as the button.
		if (InputService.action.Action1.WasPressed)
		{
			OnRentButtonPressed();
		}
	}
}
