/*
 * Hosts a tabbed settings screen: tab buttons call ShowPage, which shows the page in
 * _settingsPages whose Page matches and hides the rest. Handlers are wired once in Awake,
 * including each page's OnSettingsChanged, which turns on the _changesWarning object. Every enable
 * resets the screen to the General page, with the warning hidden and the General button selected.
 * Tab clicks raise _ignoreChangeWarning around ShowPage, so change events that arrive while a page
 * is being shown do not light the warning. Reset asks for confirmation through ConfirmDialogWindow
 * and then resets the pages currently shown.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None, false, false)]
    public class GameSettingsScreen : MonoBehaviour
    {
        [SerializeField]
        private CommonButton _generalButton;
    
        [SerializeField]
        private CommonButton _interfaceButton;

        [SerializeField]
        private CommonButton _graphicsButton;

        [SerializeField]
        private CommonButton _soundButton;

        [SerializeField]
        private CommonButton _controlsButton;

        [SerializeField]
        private CommonButton _keybindingButton;

        [SerializeField]
        private CommonButton _creditsButton;

        [SerializeField]
        private CommonButton _backButton;

        [SerializeField]
        private CommonButton _resetToDefaultButton;

        /// <summary>
        /// Each page is matched to a tab by its Page value; ShowPage shows every entry with the
        /// requested value, so two pages sharing a value would be shown together.
        /// </summary>
        [SerializeField]
        private GameSettingsPage[] _settingsPages;

        /// <summary>
        /// Shown when a page reports a change outside a tab switch, and hidden again on every
        /// enable.
        /// </summary>
        [SerializeField]
        private GameObject _changesWarning;

        /// <summary>
        /// True only while a tab click's ShowPage call runs; read by PageOnOnSettingsChanged.
        /// </summary>
        private bool _ignoreChangeWarning;

        /// <summary>
        /// Subscriptions live here rather than in OnEnable, so each handler is attached once per
        /// instance however often the screen is re-enabled.
        /// </summary>
        private void Awake()
        {
            _generalButton.OnClick += GeneralButtonOnClick;
            _interfaceButton.OnClick += InterfaceButtonOnClick;
            _graphicsButton.OnClick += GraphicsButtonOnClick;
            _soundButton.OnClick += SoundButtonOnClick;
            _controlsButton.OnClick += ControlsButtonOnClick;
            _keybindingButton.OnClick += KeybindingButtonOnClick;
            _creditsButton.OnClick += CreditsButtonOnOnClick;
            _backButton.OnClick += BackButtonOnClick;
            _resetToDefaultButton.OnClick += ResetToDefaultButtonOnClick;

            foreach (var page in _settingsPages)
            {
                page.OnSettingsChanged += PageOnOnSettingsChanged;
            }
        }

        private void OnEnable()
        {
            // Hiding every page first means General is inactive when ShowPage reaches it, so a
            // page whose Show returns early when already active, as GeneralPage's does, still
            // reloads its controls from the settings.
            foreach (var page in _settingsPages)
            {
                page.Hide();
            }

            // ShowPage runs here without _ignoreChangeWarning; the warning is cleared on the next
            // line, after it, so anything raised while General fills its controls is discarded.
            ShowPage(ESettingsPage.General);
            _changesWarning.SetActive(false);
            UI.Navigation.Select(_generalButton);
        }

        private void ResetToDefaultButtonOnClick(CommonButton obj, int clickCount)
        {
            // Takes the Page name of the first shown page to build the text key; for example, a
            // shown page whose Page is Graphics gives ui.settings.Graphics.confirmReset.
            string locTag = string.Empty;
            foreach (var page in _settingsPages)
            {
                if (page.IsShow)
                {
                    locTag = page.Page.ToString();
                    break;
                }
            }
            // The dialog calls ConfirmResetToDefaultDialog with the chosen option, and the reset
            // itself happens only there.
            UI.Chain<ConfirmDialogWindow>().Invoke(v => v.Configure(ConfirmResetToDefaultDialog, $"ui.settings.{locTag}.confirmReset")).Show();
        }

        private void ConfirmResetToDefaultDialog(ConfirmDialogWindow.Option obj)
        {
            // Only No cancels; any other option goes on to reset.
            if (obj == ConfirmDialogWindow.Option.No)
            {
                return;
            }

            // Resets every page that is shown, not just the first one used for the dialog text.
            foreach (var page in _settingsPages)
            {
                if (page.IsShow)
                {
                    page.ResetToDefault();
                }
            }
        }

        private void PageOnOnSettingsChanged()
        {
            // Set by tab clicks, so switching tabs alone never shows the warning.
            if (_ignoreChangeWarning)
            {
                return;
            }

            _changesWarning.SetActive(true);
        }

        private void GeneralButtonOnClick(CommonButton obj, int clickCount)
        {
            // The flag is set before ShowPage and cleared after it, so only events raised during
            // the switch are ignored; the other tab handlers repeat this with their own page.
            _ignoreChangeWarning = true;
            ShowPage(ESettingsPage.General);
            _ignoreChangeWarning = false;
        }

        private void InterfaceButtonOnClick(CommonButton obj, int clickCount)
        {
            _ignoreChangeWarning = true;
            ShowPage(ESettingsPage.Interface);
            _ignoreChangeWarning = false;
        }

        private void GraphicsButtonOnClick(CommonButton obj, int clickCount)
        {
            _ignoreChangeWarning = true;
            ShowPage(ESettingsPage.Graphics);
            _ignoreChangeWarning = false;
        }

        private void SoundButtonOnClick(CommonButton obj, int clickCount)
        {
            _ignoreChangeWarning = true;
            ShowPage(ESettingsPage.Sound);
            _ignoreChangeWarning = false;
        }

        private void ControlsButtonOnClick(CommonButton obj, int clickCount)
        {
            _ignoreChangeWarning = true;
            ShowPage(ESettingsPage.Controls);
            _ignoreChangeWarning = false;
        }

        private void KeybindingButtonOnClick(CommonButton arg1, int arg2)
        {
            _ignoreChangeWarning = true;
            ShowPage(ESettingsPage.Keybinding);
            _ignoreChangeWarning = false;
        }

        private void CreditsButtonOnOnClick(CommonButton obj, int clickCount)
        {
            // Unlike the tab buttons, Credits does not go through ShowPage or the warning flag.
            UI.Chain<CreditsScreen>().HideAll().Show();
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back();
        }

        private void ShowPage(ESettingsPage page)
        {
            // A linear pass over all pages; if no page has the requested value, every page ends up
            // hidden.
            foreach (var settingsPage in _settingsPages)
            {
                if (settingsPage.Page == page)
                {
                    settingsPage.Show();
                }
                else
                {
                    settingsPage.Hide();
                }
            }
        }
    }
}
