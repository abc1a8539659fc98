/*
 * Keeps its GameObject active only while the input type is Default.
 */
using UnityEngine;
using InControl;

public class HideOnGamepad : InputTypeObject
{
	protected override void UpdateVisibility()
	{
        gameObject.SetActive(InputService.inputType == InputService.InputTypes.Default);
	}
}
