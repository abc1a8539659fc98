/*
 * Next and Previous nudge the scrollbar by one step: 1/(numberOfSteps-1), e.g. 0.25 for 5 steps,
 * or 0.1 when steps are unset.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Scrollbar))]
public class ScrollbarWithButtons : MonoBehaviour
{
	public Button Next;
	public Button Previous;
	
	Scrollbar m_ScrollBar;

	float stepSize
	{
		get
		{
			return m_ScrollBar.numberOfSteps > 1 ? 1f / (m_ScrollBar.numberOfSteps - 1) : 0.1f;
		}
	}

	void Start()
	{
		m_ScrollBar = GetComponent<Scrollbar>();
		// Next lowers the value and Previous raises it.
		Next.onClick.AddListener(() => { m_ScrollBar.value -= stepSize; });
		Previous.onClick.AddListener(() => { m_ScrollBar.value += stepSize; });
	}
}
