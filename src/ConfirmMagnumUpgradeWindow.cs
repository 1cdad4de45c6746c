/*
 * Asks to confirm a Magnum perk upgrade. It shows the perk name, plus a grid giving each required
 * item's owned count against the needed count. The Yes button is made non-interactable when any
 * item is short. Each button invokes the callback first and then hides the window.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

[UIView(GameLoopGroup.None, false, false)]
public class ConfirmMagnumUpgradeWindow : MonoBehaviour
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

    [SerializeField]
    private RewardsGrid _rewardsGrid;

    private Action<Option> _onOptionSelected;
    private bool _canUpgrade;

    public void Configure(Action<Option> optionSelectedDelegate, MagnumPerkRecord perkRecord)
    {
        _caption.text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.confirm_magnum_upgrade"), FormatHelper.WrapInColor(Localization.Get("mgperk." + perkRecord.Id + ".name"), Colors.Green));
        Localization.ActualizeFontAndSize(_caption, TextContext.LongText);
        _onOptionSelected = optionSelectedDelegate;

        var mercenaries = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Mercenaries>();
        var items = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<MagnumCargo>();
        _canUpgrade = true;
        // Turns the price list into counts per item. For example, [a, a, b] becomes {a: 2, b: 1}.
        Dictionary<string, int> duplicatesCount = new Dictionary<string, int>();
        foreach (var item in perkRecord.UpgradePrice)
        {
            if (duplicatesCount.ContainsKey(item))
            {
                ++duplicatesCount[item];
            }
            else
            {
                duplicatesCount[item] = 1;
            }
        }
        foreach (var item in duplicatesCount)
        {
            // Owned count is taken across mercenaries and Magnum cargo for this item id.
            var count = ItemInteractionSystem.Count(mercenaries, items, item.Key);
            _rewardsGrid.AddItemIconWithQuantity(item.Key, count, item.Value);
            // For example, owning 1 of an item that needs 2 disables the upgrade, even if every
            // other item is covered.
            if (count < item.Value)
            {
                _canUpgrade = false;
            }
        }
        _rewardsGrid.EndItemIconsBlock();
        RefreshYesButton(_canUpgrade);
    }

    private void Awake()
    {
        _yesButton.OnClick += YesButtonOnOnClick;
        _noButton.OnClick += NoButtonOnOnClick;
    }

    private void NoButtonOnOnClick(CommonButton obj, int clickCount)
    {
        // Invoked before hiding, while the callback is still set; OnDisable clears it afterwards.
        _onOptionSelected?.Invoke(Option.No);
        UI.Hide<ConfirmMagnumUpgradeWindow>();
    }

    private void YesButtonOnOnClick(CommonButton obj, int clickCount)
    {
        // Checked again here in addition to the non-interactable button, so Yes never reports
        // success when items are short.
        if (!_canUpgrade)
        {
            return;
        }

        _onOptionSelected?.Invoke(Option.Yes);
        UI.Hide<ConfirmMagnumUpgradeWindow>();
    }

    private void OnDisable()
    {
        _onOptionSelected = null;
    }

    private void RefreshYesButton(bool active)
    {
        _yesButton.SetInteractable(active);
    }
}
