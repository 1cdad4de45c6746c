/*
 * A Yes/No modal. Configure sets the localized caption, optionally formatted with one argument,
 * the button labels with defaults, the callback and which button gets focus. OnEnable selects that
 * button, and each button hides the window before passing its Option to the callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

[UIView(GameLoopGroup.None, false, false)]
public class ConfirmDialogWindow : MonoBehaviour
{
    public enum Option
    {
        No,
        Yes
    }

    [SerializeField]
    private CommonButton _yesButton;

    [SerializeField]
    private CommonButton _noButton;

    [SerializeField]
    private TextMeshProUGUI _caption;

    private Action<Option> _onOptionSelected;
    private bool _focusOnApply;

    public void Configure(Action<Option> optionSelectedDelegate, string locTag,
        bool focusOnApply = true, 
        object arg0 = null,
        string applyCaption = null, 
        string cancelCaption = null)
    {
        // Only when arg0 is given does the yellow-first-letter template go through SafeFormat;
        // otherwise it is shown as is.
        _caption.text = arg0 == null ? 
            FormatHelper.ColorFirstLetter(Localization.Get(locTag), Colors.Yellow) : 
            FormatHelper.SafeFormat(FormatHelper.ColorFirstLetter(Localization.Get(locTag), Colors.Yellow), arg0);
        Localization.ActualizeFontAndSize(_caption, TextContext.LongText);
        _focusOnApply = focusOnApply;
        // Null captions fall back to the default Yes and No localization tags.
        _yesButton.ChangeLabel(applyCaption ?? "ui.dialog.yes");
        _noButton.ChangeLabel(cancelCaption ?? "ui.dialog.no_option");
        _onOptionSelected = optionSelectedDelegate;
    }

    private void Awake()
    {
        _yesButton.OnClick += YesButtonOnOnClick;
        _noButton.OnClick += NoButtonOnOnClick;
    }

    private void OnEnable()
    {
        // Uses the value from the last Configure, so Configure needs to run before the window is
        // enabled for the focus to match.
        UI.Navigation.Select(_focusOnApply ? _yesButton : _noButton);
    }

    private void OnDisable()
    {
        _onOptionSelected = null;
    }

    private void NoButtonOnOnClick(CommonButton obj, int clickCount)
    {
        // The callback is copied before hiding, because hiding may run OnDisable and clear the
        // field; the copy is then invoked with the choice.
        var backup = _onOptionSelected;
        UI.Hide<ConfirmDialogWindow>();
        backup?.Invoke(Option.No);
    }

    private void YesButtonOnOnClick(CommonButton obj, int clickCount)
    {
        var backup = _onOptionSelected;
        UI.Hide<ConfirmDialogWindow>();
        backup?.Invoke(Option.Yes);
    }
}
