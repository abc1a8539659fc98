/*
 * Shows the linked slider's value, rounded to a whole number, in this object's Text. It is set
 * once in Start and again on every slider change.
 */
using UnityEngine;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;

[RequireComponent(typeof(Text))]
public class SliderValueLabel : MonoBehaviour {
	public Slider Slider;

	private Text m_Text;

	private void Start() {
		m_Text = GetComponent<Text>();
		SetValue(Slider.value);
		Slider.onValueChanged.AddListener(SetValue);
	}

	private void SetValue(float value) {
		m_Text.text = Mathf.RoundToInt(value).ToString();
	}
}
