/*
 * Modal bill window: every Show pauses time, adds its amount to a running total and pushes the
 * window onto the closeable stack. Pay releases the pauses, charges the total and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BillWindow : MonoBehaviour
{
    public Text Reason;
    public Text Money;
    public Text Receiver;
    public string ReceiverTextMain;
    public string ReceiverTextBlissfulDream;

    private int m_Money;
	private int m_ShowCount;

	void Awake()
	{
		// The receiver label is chosen once, by the chapter active when the window wakes.
		Receiver.text = ( BalanceSingleton<ChaptersSettings>.instance.CurrentChapter == ChaptersSettings.Chapters.Main ? ReceiverTextMain : ReceiverTextBlissfulDream );
	}
	
	void Update()
	{
		if( InputService.IsGamepad() && InputService.action.Action1.WasReleased )
		{
			Pay();
		}
	}

    public void Show(string reason, int money)
    {
        // Shows before Pay accumulate: 30 then 20 displays and later charges 50, and Pay unpauses
        // twice to balance the two pauses.
        m_ShowCount++;
        BehaviourSingleton<TimeManager>.instance.Pause( true );
		GetComponent< CloseableWindow >().AddToStack();
		GuiManager.instance.FocusCenter( GetComponent< WindowOutline >(), true, true );
        gameObject.SetActive(true);
        Reason.text = reason;
        m_Money += money;
        Money.text = m_Money.ToString();
    }

    public void Pay()
	{
		while( m_ShowCount > 0 )
		{
			m_ShowCount--;
        	BehaviourSingleton<TimeManager>.instance.Pause( false );
		}
        BehaviourSingleton<Funds>.instance.AddMoney( -m_Money );
        m_Money = 0;
		GetComponent< CloseableWindow >().RemoveFromStack();
		GuiManager.instance.CloseMiddle();
        gameObject.SetActive(false);
		BehaviourSingleton<ExtendedInput>.instance.ResetActions();
    }
}
