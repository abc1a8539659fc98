/*
 * A step selector that keeps a list of value objects and shows only the current one. The current
 * value is moved by the previous and next buttons, or by gamepad left and right while the parent
 * selectable has focus. The list can be rebuilt at runtime with ClearValues and AddPrefabElement,
 * and each index change reapplies visibility and button states.
 */
using InControl;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class ValuesList : MonoBehaviour {
	public Button PreviousButton;
	public Button NextButton;
	public GameObject ValuePrefab;
	public GameObject[] Values;
	
	public int valuesCount{
		get { return Values.Length; }
	}

	public int currentIndex { get; private set; }
	public GameObject currentObject {
		get { return Values[currentIndex]; }
	}

	private bool m_IsStick;
	private GamepadSelectable m_Selectable;

	public ValuesList(){
		currentIndex = 0;
	}

	private void Start() {
		PreviousButton.onClick.AddListener(() => SetCurrentElement(currentIndex - 1));
		NextButton.onClick.AddListener(() => SetCurrentElement(currentIndex + 1));
		m_Selectable = GetComponentInParent<GamepadSelectable>();
		UpdateButtons();
	}

	public void SetCurrentElement(GameObject element){
		var index = System.Array.IndexOf(Values, element);
		if (index != -1){
			SetCurrentElement(index);
		}
	}

	public void SetCurrentElement(int index){
		// Out-of-range indexes are clamped, so stepping past either end does nothing and -1
		// selects the first value.
		currentIndex = Mathf.Clamp(index, 0, valuesCount - 1);
		Values.ModifyIndexed((v, i) => v.SetActive(i == currentIndex));
		UpdateButtons();
	}

	public void AddElement(GameObject element){
		var list = new List<GameObject>();
		list.AddRange(Values);
		list.Add(element);
		Values = list.ToArray();
		// Reapplies visibility so the new element stays hidden unless it becomes current, as the
		// first element added to an empty list does.
		SetCurrentElement(currentIndex);
	}

	public GameObject AddPrefabElement() {
		if (!ValuePrefab) {
			Debug.LogError("value prefab is empty");
			return null;
		}
		var element = Instantiate(ValuePrefab);
		element.transform.SetParent(ValuePrefab.transform.parent, false);
		AddElement(element);
		return element;
	}

	public void ClearValues(){
		Values.ToList().ForEach((o) => {
			// Objects are deactivated first because Destroy only takes effect at the end of the
			// frame.
			o.SetActive(false);
			Destroy(o);
		});
		Values = new List<GameObject>().ToArray();
		SetCurrentElement(0);
	}

	private void UpdateButtons() {
		// Both buttons are disabled when the list is empty.
		PreviousButton.interactable = valuesCount > 0 && currentIndex != 0;
		NextButton.interactable = valuesCount > 0 && currentIndex != valuesCount - 1;
	}

	private void Update() {
		if (InputService.IsGamepad() && GuiManager.instance.CurrentSelectable == m_Selectable) {
			if (InputService.action.LeftStick.WasReleased || InputService.action.DPad.WasReleased){
				// Acts as a latch: each push gives one step, and only a release re-arms it, so
				// holding the stick does not keep stepping. Until the first release, a push does
				// nothing.
				m_IsStick = true;
				return;
			}
			if (InputService.action.LeftStickLeft > 0.2f || InputService.action.DPadLeft > 0.2f){
				if (m_IsStick){
					SetCurrentElement(currentIndex - 1);
					m_IsStick = false;
				}
				return;
			}
			if (InputService.action.LeftStickRight > 0.2f || InputService.action.DPadRight > 0.2f){
				if (m_IsStick) {
					SetCurrentElement(currentIndex + 1);
					m_IsStick = false;
				}
				return;
			}
		}
	}
}
