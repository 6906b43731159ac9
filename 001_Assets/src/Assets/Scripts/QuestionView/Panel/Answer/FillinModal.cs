/*
 * A fill-in modal with an optional title, a text field, and confirm and cancel callbacks.
 * OpenModal runs the one-time setup if Start has not yet run, shows the modal and replaces only
 * the callbacks given. It then sets the title and starting text and focuses the field. Confirm
 * sends the text with line breaks removed and cancel sends nothing; both clear the field and hide
 * the modal.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class FillinModal : MonoBehaviour
{
	public Text txtTitle;
	public InputField inputField;
	[FormerlySerializedAs("btnConfrim")] public Button btnConfirm;
	public Button btnCancel;

	private bool _isInitialized;
	private event OnConfirm OnConfirmCallback;
	private event OnCancel OnCancelCallback;

	public delegate void OnConfirm(string inputText);
	public delegate void OnCancel();

	private void EmitOnConfirm(string inputText)
	{
		OnConfirmCallback?.Invoke(inputText);
	}

	private OnConfirm GetOnConfirmCallback()
	{
		return OnConfirmCallback;
	}

	private void SetOnConfirmEvent(OnConfirm onConfirmEvent)
	{
		// Cleared before adding, so each open keeps at most one confirm callback; the cancel
		// setter below works the same way.
		OnConfirmCallback = null;
		OnConfirmCallback += onConfirmEvent;
	}

	private void EmitOnCancel()
	{
		OnCancelCallback?.Invoke();
	}

	private OnCancel GetOnCancelCallback()
	{
		return OnCancelCallback;
	}

	private void SetOnCancelEvent(OnCancel onCancelEvent)
	{
		OnCancelCallback = null;
		OnCancelCallback += onCancelEvent;
	}

	public void OpenModal(string titleText = null, string editText = null, OnConfirm onConfirmCallback = null, OnCancel onCancelCallback = null)
	{
		if (!_isInitialized)
		{
			Initialize();
		}

		ShowModal();
		SetCallbacks(onConfirmCallback, onCancelCallback);
		SetTitle(titleText);
		SetInputField(editText);
		
		FocusOnInputField();
	}

	public void HideModal()
	{
		gameObject.SetActive(false);
	}

	private void ShowModal()
	{
		gameObject.SetActive(true);
	}

	private void SetTitle(string titleText = null)
	{
		if (txtTitle == null)
		{
			return;
		}

		// A null or empty title hides the title object rather than showing a blank line.
		if (titleText == null || titleText.Equals(""))
		{
			txtTitle.gameObject.SetActive(false);
		}
		else
		{
			txtTitle.gameObject.SetActive(true);
			txtTitle.text = titleText;
		}
	}

	private void SetInputField(string editText = null)
	{
		if (inputField == null)
		{
			return;
		}

		// Null becomes an empty string, so reopening with no text clears whatever was typed
		// before.
		inputField.text = editText ?? "";
	}

	private void SetCallbacks(OnConfirm onConfirmCallback, OnCancel onCancelCallback)
	{
		if (onConfirmCallback != null)
		{
			SetOnConfirmEvent(onConfirmCallback);
		}

		if (onCancelCallback != null)
		{
			SetOnCancelEvent(onCancelCallback);
		}
	}

	private void FocusOnInputField()
	{
		if (inputField == null)
		{
			return;
		}
        
		inputField.ActivateInputField();
		inputField.Select();
	}

	private void AddBtnListeners()
	{
		if (btnConfirm != null)
		{
			btnConfirm.onClick.AddListener(OnBtnConfirmClicked);
		}

		if (btnCancel != null)
		{
			btnCancel.onClick.AddListener(OnBtnCancelClicked);
		}
	}

	private void OnBtnConfirmClicked()
	{
		var answer = "";
		if (inputField != null)
		{
			answer = inputField.text;
			// The text is read before the field is reset, so the answer survives the clear.
			SetInputField();
		}
		// Example: typing 12, a line break, then 34 sends 1234.
		answer = answer.Replace("\n", "").Replace("\r", "");
		
		if (GetOnConfirmCallback() != null)
		{
			EmitOnConfirm(answer);
		}
		HideModal();
	}

	private void OnBtnCancelClicked()
	{
		if (inputField != null)
		{
			SetInputField();
		}
		if (GetOnCancelCallback() != null)
		{
			EmitOnCancel();
		}
		HideModal();
	}

	private void Initialize()
	{
		if (_isInitialized)
		{
			return;
		}

		gameObject.SetActive(true);
        
		// Hides the title and empties the field while the object is briefly active, before it is
		// switched off again.
		SetTitle();
		SetInputField();
		AddBtnListeners();

		_isInitialized = true;
		gameObject.SetActive(false);
	}

	private void Start()
	{
		Initialize();
	}
}
