/*
 * Shows one input binding either as a sprite icon or as a text label over an optional background,
 * then resizes its own RectTransform to fit. Configure only stores the background flag, text
 * context and text colour, and the Initialize methods read them, so it should be called first.
 * Each Initialize variant switches between sprite mode (icon on, text hidden) and text mode (text
 * on, background as configured), then applies Lock(_locked) and CalcSize. Controller actions first
 * get a generic sprite, and that can be replaced by a sprite for the controller family, which is
 * detected or set in the game settings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

public class HotkeyIcon : MonoBehaviour
{
	[SerializeField] private Image _hotkeyIcon;

	[SerializeField] private Image _symbolBg;

	[SerializeField] private TextMeshProUGUI _symbolText;

	[SerializeField] private ContentSizeFitter _textContentSizeFitter;

	/// <summary>
	/// Serialized, but Configure overwrites it; Initialize(KeyCode) copies it into
	/// _defaultTextColor.
	/// </summary>
	[SerializeField] private Color _normalTextColor;

	[SerializeField] private Color _notSetTextColor;

	[SerializeField] private Color _lockedTextColor;

	[SerializeField] private Sprite _keyCombinationSprite;

	[SerializeField] private Sprite _symbolBgNormalSprite;

	[SerializeField] private Sprite _symbolBgLockedSprite;

	[SerializeField] private Sprite _keyMouse0Sprite;

	[SerializeField] private Sprite _keyMouse1Sprite;

	[SerializeField] private Sprite _keyMouse2Sprite;

	[SerializeField] private Sprite _keySpaceSprite;

	[SerializeField] private Sprite _keyEnterSprite;

	[SerializeField] private Sprite _keyMouseMiddleUpSprite;

	[SerializeField] private Sprite _keyMouseMiddleDownSprite;

	[SerializeField] private Sprite _keyArrowUpSprite;

	[SerializeField] private Sprite _keyArrowDownSprite;

	[SerializeField] private Sprite _keyArrowLeftSprite;

	[SerializeField] private Sprite _keyArrowRightSprite;

	[SerializeField] private Sprite _keyPgDownSprite;

	[SerializeField] private Sprite _keyPgUpSprite;

	[SerializeField] private Sprite _keyBackspaceSprite;

	[SerializeField] private Sprite _keyShiftSprite;

	[SerializeField] private Sprite _keyControlSprite;

	[SerializeField] private Sprite _keyAltSprite;

	[SerializeField] private Sprite _keyHomeSprite;

	[SerializeField] private Sprite _keyEndSprite;

	[SerializeField] private Sprite _joystickLeftStickXPosSprite;

	[SerializeField] private Sprite _joystickLeftStickXNegSprite;

	[SerializeField] private Sprite _joystickLeftStickYPosSprite;

	[SerializeField] private Sprite _joystickLeftStickYNegSprite;

	[SerializeField] private Sprite _joystickRightStickXPosSprite;

	[SerializeField] private Sprite _joystickRightStickXNegSprite;

	[SerializeField] private Sprite _joystickRightStickYPosSprite;

	[SerializeField] private Sprite _joystickRightStickYNegSprite;

	[SerializeField] private Sprite _joystickActionBottomRow1Sprite;

	[SerializeField] private Sprite _joystickActionBottomRow2Sprite;

	/// <summary>
	/// The Sony sprites are chosen only when the controller family is Playstation.
	/// </summary>
	[SerializeField] private Sprite _joystickActionBottomRow2SonySprite;

	[SerializeField] private Sprite _joystickActionBottomRow3Sprite;

	[SerializeField] private Sprite _joystickActionTopRow1Sprite;

	[SerializeField] private Sprite _joystickActionTopRow2Sprite;

	[SerializeField] private Sprite _joystickActionTopRow1SonySprite;

	[SerializeField] private Sprite _joystickActionTopRow2SonySprite;

	[SerializeField] private Sprite _joystickActionTopRow3Sprite;

	[SerializeField] private Sprite _joystickLeftShoulder1Sprite;

	[SerializeField] private Sprite _joystickLeftShoulder2Sprite;

	[SerializeField] private Sprite _joystickRightShoulder1Sprite;

	[SerializeField] private Sprite _joystickRightShoulder2Sprite;

	/// <summary>
	/// The Nin sprites are chosen only when the controller family is Nintendo.
	/// </summary>
	[SerializeField] private Sprite _joystickLeftShoulder1NinSprite;

	[SerializeField] private Sprite _joystickLeftShoulder2NinSprite;

	[SerializeField] private Sprite _joystickRightShoulder1NinSprite;

	[SerializeField] private Sprite _joystickRightShoulder2NinSprite;

	[SerializeField] private Sprite _joystickCenter1Sprite;

	[SerializeField] private Sprite _joystickCenter2Sprite;

	[SerializeField] private Sprite _joystickCenter2SonySprite;

	[SerializeField] private Sprite _joystickCenter1NinSprite;

	[SerializeField] private Sprite _joystickCenter2NinSprite;

	[SerializeField] private Sprite _joystickCenter3Sprite;

	[SerializeField] private Sprite _joystickLeftStickButtonSprite;

	[SerializeField] private Sprite _joystickRightStickButtonSprite;

	[SerializeField] private Sprite _joystickDPadUpSprite;

	[SerializeField] private Sprite _joystickDPadRightSprite;

	[SerializeField] private Sprite _joystickDPadDownSprite;

	[SerializeField] private Sprite _joystickDPadLeftSprite;

	[SerializeField] private Sprite _joystickDPadUpNinSprite;

	[SerializeField] private Sprite _joystickDPadRightNinSprite;

	[SerializeField] private Sprite _joystickDPadDownNinSprite;

	[SerializeField] private Sprite _joystickDPadLeftNinSprite;

	/// <summary>
	/// Remembered so that every Initialize call applies the locked look again through
	/// Lock(_locked).
	/// </summary>
	private bool _locked;

	private bool _showSymbolBg;

	/// <summary>
	/// The unlocked text colour that Lock restores; it is set to _notSetTextColor for an unbound
	/// key and to _normalTextColor for a key code.
	/// </summary>
	private Color _defaultTextColor;

	private TextContext _textContext;

	/// <summary>
	/// True in sprite mode and false when the text label is showing.
	/// </summary>
	public bool IsSymbolHotkeyShowing => _hotkeyIcon.enabled;

	/// <summary>
	/// Unlocking restores _defaultTextColor, not _normalTextColor, so an unbound "--" label keeps
	/// the not-set colour after an unlock.
	/// </summary>
	public void Lock(bool value)
	{
		_locked = value;
		_symbolBg.sprite = (value ? _symbolBgLockedSprite : _symbolBgNormalSprite);
		_symbolText.color = (value ? _lockedTextColor : _defaultTextColor);
	}

	/// <summary>
	/// Changes nothing on screen; the new values take effect at the next Initialize call.
	/// </summary>
	public void Configure(bool showSymbolBg, TextContext textContext, Color textColor)
	{
		_showSymbolBg = showSymbolBg;
		_textContext = textContext;
		_normalTextColor = textColor;
	}

	public void InitializeAsNotSetBind()
	{
		_hotkeyIcon.enabled = false;
		_symbolBg.enabled = _showSymbolBg;
		_symbolText.text = "--";
		_symbolText.fontSize = 12f;
		_symbolText.color = _notSetTextColor;
		// Storing the not-set colour as the default keeps it in place when Lock(false) runs just
		// below.
		_defaultTextColor = _notSetTextColor;
		// This runs after the font size is set to 12, so the localization settings for
		// _textContext can still change the font and size.
		Localization.ActualizeFontAndSize(_symbolText, _textContext);
		_symbolText.gameObject.SetActive(value: true);
		// Lock runs after the colour is assigned, so a locked icon shows the locked colour instead
		// of the not-set colour.
		Lock(_locked);
		CalcSize();
	}

	/// <summary>
	/// Text colour and _defaultTextColor are left unchanged here, because the text is hidden.
	/// </summary>
	public void InitializeAsKeyCombination()
	{
		_hotkeyIcon.enabled = true;
		_symbolBg.enabled = false;
		_symbolText.gameObject.SetActive(value: false);
		_hotkeyIcon.sprite = _keyCombinationSprite;
		// SetNativeSize makes the icon as wide as its sprite, and CalcSize then copies that width
		// to the root.
		_hotkeyIcon.SetNativeSize();
		Lock(_locked);
		CalcSize();
	}

	public void Initialize(ControllerAction joystickAction)
	{
		_hotkeyIcon.enabled = true;
		_symbolBg.enabled = false;
		_symbolText.gameObject.SetActive(value: false);
		// Stays null for an action that no case lists, and then the icon keeps its previous sprite
		// (see the null check below).
		Sprite sprite = null;
		switch (joystickAction)
		{
		case ControllerAction.LeftStickXPos:
			sprite = _joystickLeftStickXPosSprite;
			break;
		case ControllerAction.LeftStickXNeg:
			sprite = _joystickLeftStickXNegSprite;
			break;
		case ControllerAction.LeftStickYPos:
			sprite = _joystickLeftStickYPosSprite;
			break;
		case ControllerAction.LeftStickYNeg:
			sprite = _joystickLeftStickYNegSprite;
			break;
		case ControllerAction.RightStickXPos:
			sprite = _joystickRightStickXPosSprite;
			break;
		case ControllerAction.RightStickXNeg:
			sprite = _joystickRightStickXNegSprite;
			break;
		case ControllerAction.RightStickYPos:
			sprite = _joystickRightStickYPosSprite;
			break;
		case ControllerAction.RightStickYNeg:
			sprite = _joystickRightStickYNegSprite;
			break;
		case ControllerAction.ActionBottomRow1:
			sprite = _joystickActionBottomRow1Sprite;
			break;
		case ControllerAction.ActionBottomRow2:
			sprite = _joystickActionBottomRow2Sprite;
			break;
		case ControllerAction.ActionBottomRow3:
			sprite = _joystickActionBottomRow3Sprite;
			break;
		case ControllerAction.ActionTopRow1:
			sprite = _joystickActionTopRow1Sprite;
			break;
		case ControllerAction.ActionTopRow2:
			sprite = _joystickActionTopRow2Sprite;
			break;
		case ControllerAction.ActionTopRow3:
			sprite = _joystickActionTopRow3Sprite;
			break;
		case ControllerAction.LeftShoulder1:
			sprite = _joystickLeftShoulder1Sprite;
			break;
		case ControllerAction.LeftShoulder2:
			sprite = _joystickLeftShoulder2Sprite;
			break;
		case ControllerAction.RightShoulder1:
			sprite = _joystickRightShoulder1Sprite;
			break;
		case ControllerAction.RightShoulder2:
			sprite = _joystickRightShoulder2Sprite;
			break;
		case ControllerAction.Center1:
			sprite = _joystickCenter1Sprite;
			break;
		case ControllerAction.Center2:
			sprite = _joystickCenter2Sprite;
			break;
		case ControllerAction.Center3:
			sprite = _joystickCenter3Sprite;
			break;
		case ControllerAction.LeftStickButton:
			sprite = _joystickLeftStickButtonSprite;
			break;
		case ControllerAction.RightStickButton:
			sprite = _joystickRightStickButtonSprite;
			break;
		case ControllerAction.DPadUp:
			sprite = _joystickDPadUpSprite;
			break;
		case ControllerAction.DPadRight:
			sprite = _joystickDPadRightSprite;
			break;
		case ControllerAction.DPadDown:
			sprite = _joystickDPadDownSprite;
			break;
		case ControllerAction.DPadLeft:
			sprite = _joystickDPadLeftSprite;
			break;
		}
		InputController instance = SingletonMonoBehaviour<InputController>.Instance;
		GameSettings instance2 = SingletonMonoBehaviour<GameSettings>.Instance;
		InputController.ControllerFamily controllerFamily = instance.ControllerFamilyType;
		// In auto mode the detected controller family decides the icon style; otherwise the
		// KeyIconStyle setting overrides it.
		if (!instance2.AutoKeyIconStyleMode)
		{
			controllerFamily = instance2.KeyIconStyle;
		}
		// Only the Playstation and Nintendo families change the sprite; any other family keeps the
		// sprite from the first switch.
		switch (controllerFamily)
		{
		case InputController.ControllerFamily.Playstation:
			switch (joystickAction)
			{
			case ControllerAction.ActionTopRow1:
				sprite = _joystickActionTopRow1SonySprite;
				break;
			case ControllerAction.ActionTopRow2:
				sprite = _joystickActionTopRow2SonySprite;
				break;
			case ControllerAction.ActionBottomRow1:
				sprite = _joystickActionTopRow1Sprite;
				break;
			case ControllerAction.ActionBottomRow2:
				sprite = _joystickActionBottomRow2SonySprite;
				break;
			case ControllerAction.Center2:
				sprite = _joystickCenter2SonySprite;
				break;
			}
			break;
		// Nintendo swaps the paired face-button sprites: ActionTopRow1 shows the TopRow2 sprite,
		// and ActionBottomRow2 shows the BottomRow1 sprite.
		case InputController.ControllerFamily.Nintendo:
			switch (joystickAction)
			{
			case ControllerAction.DPadUp:
				sprite = _joystickDPadUpNinSprite;
				break;
			case ControllerAction.DPadDown:
				sprite = _joystickDPadDownNinSprite;
				break;
			case ControllerAction.DPadLeft:
				sprite = _joystickDPadLeftNinSprite;
				break;
			case ControllerAction.DPadRight:
				sprite = _joystickDPadRightNinSprite;
				break;
			case ControllerAction.LeftShoulder1:
				sprite = _joystickLeftShoulder1NinSprite;
				break;
			case ControllerAction.LeftShoulder2:
				sprite = _joystickLeftShoulder2NinSprite;
				break;
			case ControllerAction.RightShoulder1:
				sprite = _joystickRightShoulder1NinSprite;
				break;
			case ControllerAction.RightShoulder2:
				sprite = _joystickRightShoulder2NinSprite;
				break;
			case ControllerAction.Center1:
				sprite = _joystickCenter1Sprite;
				break;
			case ControllerAction.Center2:
				sprite = _joystickCenter2Sprite;
				break;
			case ControllerAction.ActionTopRow2:
				sprite = _joystickActionTopRow1Sprite;
				break;
			case ControllerAction.ActionTopRow1:
				sprite = _joystickActionTopRow2Sprite;
				break;
			case ControllerAction.ActionBottomRow1:
				sprite = _joystickActionBottomRow2Sprite;
				break;
			case ControllerAction.ActionBottomRow2:
				sprite = _joystickActionBottomRow1Sprite;
				break;
			}
			break;
		}
		// When no sprite was resolved, the icon stays enabled and still shows its earlier sprite,
		// and only the lock and size are applied again.
		if (sprite != null)
		{
			_hotkeyIcon.sprite = sprite;
			_hotkeyIcon.SetNativeSize();
		}
		Lock(_locked);
		CalcSize();
	}

	/// <summary>
	/// Keys with their own sprite switch to sprite mode; every other key code is shown as localized
	/// text.
	/// </summary>
	public void Initialize(KeyCode keyCode)
	{
		// Puts the icon into sprite mode with the given sprite, sized to the sprite's native size.
		void SetIcon(Sprite sp)
		{
			_hotkeyIcon.enabled = true;
			_symbolBg.enabled = false;
			_symbolText.gameObject.SetActive(value: false);
			_hotkeyIcon.sprite = sp;
			_hotkeyIcon.SetNativeSize();
		}
		// Set even in sprite mode, so that a later Lock(false) on this icon restores the normal
		// colour rather than an older not-set colour.
		_symbolText.color = _normalTextColor;
		_defaultTextColor = _normalTextColor;
		switch (keyCode)
		{
		case KeyCode.Mouse0:
			SetIcon(_keyMouse0Sprite);
			break;
		case KeyCode.Mouse1:
			SetIcon(_keyMouse1Sprite);
			break;
		case KeyCode.Mouse2:
			SetIcon(_keyMouse2Sprite);
			break;
		case KeyCode.PageUp:
			SetIcon(_keyPgUpSprite);
			break;
		case KeyCode.PageDown:
			SetIcon(_keyPgDownSprite);
			break;
		// The left and right variants of a modifier key share one sprite.
		case KeyCode.LeftControl:
		case KeyCode.RightControl:
			SetIcon(_keyControlSprite);
			break;
		case KeyCode.LeftShift:
		case KeyCode.RightShift:
			SetIcon(_keyShiftSprite);
			break;
		case KeyCode.LeftAlt:
		case KeyCode.RightAlt:
			SetIcon(_keyAltSprite);
			break;
		case KeyCode.Return:
		case KeyCode.KeypadEnter:
			SetIcon(_keyEnterSprite);
			break;
		case KeyCode.Backspace:
			SetIcon(_keyBackspaceSprite);
			break;
		case KeyCode.UpArrow:
			SetIcon(_keyArrowUpSprite);
			break;
		case KeyCode.DownArrow:
			SetIcon(_keyArrowDownSprite);
			break;
		case KeyCode.LeftArrow:
			SetIcon(_keyArrowLeftSprite);
			break;
		case KeyCode.RightArrow:
			SetIcon(_keyArrowRightSprite);
			break;
		case KeyCode.Space:
			SetIcon(_keySpaceSprite);
			break;
		case KeyCode.Home:
			SetIcon(_keyHomeSprite);
			break;
		case KeyCode.End:
			SetIcon(_keyEndSprite);
			break;
		case KeyCode.Greater:
			SetIcon(_keyMouseMiddleUpSprite);
			break;
		case KeyCode.Less:
			SetIcon(_keyMouseMiddleDownSprite);
			break;
		// Text mode uses the localized key name at size 9, which the localization settings can
		// still adjust, and the background follows _showSymbolBg.
		default:
			_symbolText.text = InputHelper.GetKeyCodeLoc(keyCode);
			_symbolText.fontSize = 9f;
			_symbolText.gameObject.SetActive(value: true);
			Localization.ActualizeFontAndSize(_symbolText, _textContext);
			_hotkeyIcon.enabled = false;
			_symbolBg.enabled = _showSymbolBg;
			break;
		}
		CalcSize();
		Lock(_locked);
	}

	/// <summary>
	/// Makes the root RectTransform as wide as whatever is currently showing.
	/// </summary>
	private void CalcSize()
	{
		// Makes the ContentSizeFitter resize the text width now, so the text sizeDelta read below
		// is current and not left over from the previous label.
		_textContentSizeFitter.SetLayoutHorizontal();
		// If the object has no RectTransform, the cast gives null and the size assignments below
		// throw, so this component must sit on a UI object.
		RectTransform rectTransform = transform as RectTransform;
		if (_symbolText.gameObject.activeSelf)
		{
			// In text mode the width is the larger of background and text: a background 24 wide
			// with text 40 wide gives 40, and the height comes from the background.
			float x = Mathf.Max(_symbolBg.rectTransform.sizeDelta.x, _symbolText.rectTransform.sizeDelta.x);
			rectTransform.sizeDelta = new Vector2(x, _symbolBg.rectTransform.sizeDelta.y);
		}
		else
		{
			// In sprite mode only the width follows the icon; the root keeps its current height.
			rectTransform.sizeDelta = new Vector2(_hotkeyIcon.rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
		}
	}
}
