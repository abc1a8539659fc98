/*
 * Ad row that keeps its ad and clones the hidden NpcAd template once per NPC data entry, placing
 * each clone beside the template.
 */
using UnityEngine;


public class RentWindowItem : MonoBehaviour 
{
	public NpcAd Ad {get; private set;}
	
	[SerializeField]
	GameObject NpcAd;

	public void Init(NpcAd ad)
	{
		Ad = ad;
		Misc.Modify(ad.Data, data => {
			GameObject go = GameObject.Instantiate(NpcAd);
			go.transform.SetParent(NpcAd.transform.parent, false);
			go.GetComponent<NpcRentInfoView>().Init(data);
			go.SetActive(true);
		});
		NpcAd.SetActive(false);
	}
}
