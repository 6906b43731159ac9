/*
 * A reusable panel with a title and two input fields whose buttons are rebound each time it is
 * shown. Callers read inputField1 and inputField2 directly from their button callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AccountMergeData : MonoBehaviour {
    public InputField inputField1;
    public InputField inputField2;

    [SerializeField]
    private Text title = default;
    [SerializeField]
    private Button btnPositive = default;
    [SerializeField]
    private Button btnNegative = default;

    private Action _confirmCallback;
    private Action _negativeCallback;

    public void InitPanel(
        string title,
        UnityEngine.Events.UnityAction positiveAction,
        UnityEngine.Events.UnityAction negativeAction = null
        ) {
        this.title.text = title;
        if (btnPositive != null) {
            // Clearing listeners first means a panel reused for another step fires only the
            // actions from the latest InitPanel call; a button that is not assigned is skipped.
            btnPositive.onClick.RemoveAllListeners();
            btnPositive.onClick.AddListener(positiveAction);
        }
        if (btnNegative != null) {
            btnNegative.onClick.RemoveAllListeners();
            btnNegative.onClick.AddListener(negativeAction);
        }
        gameObject.SetActive(true);
    }

    public void ClosePanel() {
        // Only deactivates the object, so the field text stays readable after closing.
        this.gameObject.SetActive(false);
    }
}
