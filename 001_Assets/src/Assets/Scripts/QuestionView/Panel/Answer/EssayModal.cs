/*
 * A single-line text modal that hands its input text to one confirm callback and then hides. Setup
 * runs once, from Start or from the first OpenModal. OpenModal shows the modal, keeps or replaces
 * the callback, and focuses the field.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class EssayModal : MonoBehaviour
{
	public InputField inputField;
	[FormerlySerializedAs("btnConfrim")] public Button btnConfirm;
	public Button btnCancel;

	private bool _isInitialized;
	private event OnConfirm OnConfirmCallback;

	public delegate void OnConfirm(string inputText);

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
		// Clearing first means only the newest callback stays attached.
		OnConfirmCallback = null;
		OnConfirmCallback += onConfirmEvent;
	}

	public void OpenModal(string editText = null, OnConfirm onConfirmCallback = null)
	{
		if (!_isInitialized)
		{
			Initialize();
		}

		ShowModal();
		SetCallbacks(onConfirmCallback);
		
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

	private void SetCallbacks(OnConfirm onConfirmCallback)
	{
		// A null callback leaves the one from an earlier open in place.
		if (onConfirmCallback != null)
		{
			SetOnConfirmEvent(onConfirmCallback);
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
			btnCancel.onClick.AddListener(OnBtnConfirmClicked);
		}
	}

	private void OnBtnConfirmClicked()
	{
		if (GetOnConfirmCallback() != null)
		{
			EmitOnConfirm(inputField.text);
		}
		HideModal();
	}

	private void Initialize()
	{
		if (_isInitialized)
		{
			return;
		}

		// The object is switched on only while listeners are added, then left off until OpenModal
		// shows it.
		gameObject.SetActive(true);
        
		AddBtnListeners();

		_isInitialized = true;
		gameObject.SetActive(false);
	}

	private void Start()
	{
		Initialize();
	}
}
