/*
 * Wraps either a legacy Unity InputField or a TextMeshPro input field behind the Navigable
 * selection model, so keyboard or gamepad navigation can highlight, focus and release it. Getters
 * and EvaluateConfirm use the legacy field when both are set, while SetText writes to both. Awake
 * hooks the submit and end-edit listeners. End-edit is re-raised as OnEndEdit, and submit only
 * raises a flag that LateUpdate consumes to normalise line breaks. For the TMP field, OnEnable
 * captures the current localisation font, and each typed character is kept only if that font has a
 * glyph for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN;

public class InputFieldWrapper : Navigable
{
	[SerializeField]
	private InputField _inputField;

	[SerializeField]
	private TMP_InputField _inputFieldTMP;

	[SerializeField]
	private Color _defaultColor;

	[SerializeField]
	private Image _selectionBorder;

	[SerializeField]
	private bool _convertLines = true;

	/// <summary>
	/// Set by the field's submit event and cleared in LateUpdate once the text has been rewritten.
	/// </summary>
	private bool _wasSumbit;

	/// <summary>
	/// Font taken from Localization on enable and null while disabled; while it is null the
	/// validator accepts every character.
	/// </summary>
	private TMP_FontAsset _validateFont;

	public bool IsActiveInputField
	{
		get
		{
			if (_inputField != null)
			{
				return _inputField.IsActive();
			}
			return _inputFieldTMP != null && _inputFieldTMP.IsActive();
		}
	}

	public bool IsFocusedInputField
	{
		get
		{
			if (_inputField != null)
			{
				return _inputField.isFocused;
			}
			return _inputFieldTMP != null && _inputFieldTMP.isFocused;
		}
	}

	public event Action<string> OnEndEdit = delegate
	{
	};

	public override void Select()
	{
		if (_inputField != null)
		{
			_inputField.textComponent.color = Colors.Yellow;
		}
		if (_inputFieldTMP != null)
		{
			_inputFieldTMP.textComponent.color = Colors.Yellow;
		}
		// The border stays visible unless the field is both active and focused, so it hides while
		// the user is typing.
		_selectionBorder.gameObject.SetActive(!IsActiveInputField || !IsFocusedInputField);
	}

	public override void Diselect()
	{
		if (_inputField != null)
		{
			_inputField.textComponent.color = _defaultColor;
		}
		if (_inputFieldTMP != null)
		{
			_inputFieldTMP.textComponent.color = _defaultColor;
		}
		_selectionBorder.gameObject.SetActive(value: false);
	}

	public override void EvaluateConfirm()
	{
		// The field is already being edited, so confirming again must not reselect or reactivate
		// it.
		if (IsActiveInputField && IsFocusedInputField)
		{
			return;
		}
		if (_inputField != null)
		{
			EventSystem.current.SetSelectedGameObject(_inputField.gameObject);
			_inputField.Select();
			_inputField.ActivateInputField();
		}
		else if (_inputFieldTMP != null)
		{
			EventSystem.current.SetSelectedGameObject(_inputFieldTMP.gameObject);
			_inputFieldTMP.Select();
			_inputFieldTMP.ActivateInputField();
		}
	}

	public override void ProcessInput()
	{
		// The Back key leaves editing: the field loses focus, the event system selection is
		// cleared and input capture is released back to navigation.
		if (SingletonMonoBehaviour<InputController>.Instance.IsKeyDown("Back", "UI"))
		{
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
			_inputField?.DeactivateInputField();
			_inputFieldTMP?.DeactivateInputField();
			EventSystem.current.SetSelectedGameObject(null);
			UncaptureInput();
		}
	}

	public void ActivateInputField()
	{
		_inputField?.ActivateInputField();
		_inputFieldTMP?.ActivateInputField();
	}

	public void SetText(string text)
	{
		if (_inputField != null)
		{
			_inputField.text = text;
		}
		if (_inputFieldTMP != null)
		{
			_inputFieldTMP.text = text;
		}
	}

	public string GetText()
	{
		if (_inputField != null)
		{
			return _inputField.text;
		}
		if (_inputFieldTMP != null)
		{
			return _inputFieldTMP.text;
		}
		return null;
	}

	private void Awake()
	{
		if (_inputField != null)
		{
			_inputField.onSubmit.AddListener(InputFieldOnSubmit);
			_inputField.onEndEdit.AddListener(InputFieldOnEndEdit);
		}
		if (_inputFieldTMP != null)
		{
			_inputFieldTMP.onSubmit.AddListener(InputFieldOnSubmit);
			_inputFieldTMP.onEndEdit.AddListener(InputFieldOnEndEdit);
			_inputFieldTMP.onValidateInput += InputFieldTMPOnValidateInput;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (_inputFieldTMP != null)
		{
			_validateFont = Localization.GetActualFont();
			_inputFieldTMP.SetGlobalFontAsset(_validateFont);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		_validateFont = null;
	}

	private void InputFieldOnSubmit(string arg0)
	{
		_wasSumbit = true;
	}

	private void InputFieldOnEndEdit(string arg0)
	{
		this.OnEndEdit?.Invoke(arg0);
	}

	private char InputFieldTMPOnValidateInput(string text, int charIndex, char addedChar)
	{
		if (_validateFont == null)
		{
			return addedChar;
		}
		// Returning '\0' makes TMP drop the typed character, so glyphs missing from the active
		// font never enter the text.
		if (_validateFont.characterLookupTable.ContainsKey(addedChar))
		{
			return addedChar;
		}
		return '\0';
	}

	private void Update()
	{
		// Recomputed every frame so navigation input is held back for exactly as long as the user
		// is typing in the field.
		IsInputCaptured = IsActiveInputField && IsFocusedInputField;
	}

	private void LateUpdate()
	{
		// Handled in LateUpdate, after the submit callback has set the flag during the frame, so
		// the submitted text is rewritten once and the flag is reset.
		if (_wasSumbit && _convertLines)
		{
			// Normalizes line breaks: every "\r\n", "\r" or "\n" becomes Environment.NewLine.
			IEnumerable<string> source = from s in Regex.Split(GetText(), "\r\n|\r|\n")
				select s;
			SetText(string.Join(Environment.NewLine, source.ToArray()));
			_wasSumbit = false;
		}
	}
}
