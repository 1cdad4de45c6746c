/*
 * Shows a one-button message with the first letter of the text colored yellow. The OK button runs
 * the optional callback from Configure and then hides the window. Process sets interruptProcessing
 * to true on every call.
 */
using System;
using TMPro;
using UnityEngine;

namespace MELLAFEN;

[UIView(GameLoopGroup.None, false, false)]
public class AlertDialogWindow : MonoBehaviour, IProcessable
{    
    [SerializeField]
    private CommonButton _okButton;

    [SerializeField]
    private TextMeshProUGUI _caption;

    private Action _onConfirmed;
    
    public void Configure(string text, Action onConfirmed = null)
    {
        _caption.text = FormatHelper.ColorFirstLetter(text, Colors.Yellow);
        Localization.ActualizeFontAndSize(_caption, TextContext.LongText);

        // Null is allowed here; the OK handler calls this with a null-conditional.
        _onConfirmed = onConfirmed;
    }

    public void Process(out bool interruptProcessing)
    {
        interruptProcessing = true;
    }

    private void Awake()
    {
        _okButton.OnClick += OkButtonOnOnClick;
    }

    private void OnDisable()
    {
        // Dropped on hide so that a later showing does not reuse this configuration's callback.
        _onConfirmed = null;
    }

    private void OkButtonOnOnClick(CommonButton obj, int clickCount)
    {
        // The callback runs before the window is hidden.
        _onConfirmed?.Invoke();
        UI.Hide<AlertDialogWindow>();
    }
}
