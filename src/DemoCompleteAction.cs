/*
 * Shows the rate-app window when the Main chapter is purchased. Otherwise it activates the
 * alert_demo_complete child of the root OverlappingWindows object.
 */
using UnityEngine;

public class DemoCompleteAction : QuestAction 
{

	public override void Run ()
	{
		if(ServicesController.IsDlcPurchased(ChaptersSettings.Chapters.Main))
		{
			RateAppWindow.ShowRateWindow();
		}
		else
		{
			GameObject allWindows = GameObject.Find("/OverlappingWindows");
			Transform demoComplete = allWindows.transform.FindChild("alert_demo_complete");
			demoComplete.gameObject.SetActive(true);
		}
		
	}
}
