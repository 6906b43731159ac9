/*
 * Exposes the Inspector-assigned button list as a new array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnswerPanelButtons : MonoBehaviour
{
	public List<Button> buttons;

	public Button[] GetSelectionButtons()
	{
		return buttons.ToArray();
	}
}
