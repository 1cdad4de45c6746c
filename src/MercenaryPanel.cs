/*
 * Shows one mercenary's card: the name, a class label, the rank icon, backpack, class and implants
 * icons, and a state icon for cloning, healing or training, with tooltips. Initialize fills every
 * child from a Mercenary, or from a null one for an empty profile slot. The chosen Mode decides
 * whether the panel as a whole or its small icons take navigation and clicks. Select, Diselect and
 * EvaluateConfirm route gamepad navigation through the same pointer handlers, so the hover border
 * and clicks behave the same for both inputs. Results leave through the OnSelected and
 * OnIconSelected events.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MercenaryPanel : Navigable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private GameObject _rankUnblocked;
        [SerializeField] private GameObject _rankBlocked;
        [SerializeField] private Image _rankIcon;
        [SerializeField] private Image _yellowBorder;
        [SerializeField] private MercenaryBackpackIcon _backpackIcon;
        [SerializeField] private MercenaryClassIcon _classIcon;
        [SerializeField] private MercenaryImplantsIcon _implantsIcon;
        [SerializeField] private MercenaryStateIcon _mercenaryStateIcon;
        [SerializeField] private MercenaryTooltipHandler _mercenaryTooltipHandler;
        [SerializeField] private RankTooltipHandler _rankTooltipHandler;
        [SerializeField] private TextMeshProUGUI _mercName;
        [SerializeField] private TextMeshProUGUI _mercClass;

        private Mercenary _mercenary;
        private Mode _currentMode;

        /// <summary>
        /// Only in PanelSelectable mode can the panel itself be focused; in StateIconsSelectable
        /// mode navigation goes to the child icons instead.
        /// </summary>
        public override bool IsInteractable => _currentMode == Mode.PanelSelectable;

        /// <summary>
        /// Gives the navigation target for this card. Outside PanelSelectable mode it prefers the
        /// backpack icon, and falls back to the state icon when Initialize hid the backpack, for
        /// example for a mercenary in the Cloning state.
        /// </summary>
        public Navigable GetFocus
        {
            get
            {
                switch (_currentMode)
                {
                    case Mode.PanelSelectable:
                        return this; // panel itself

                    default:
                        return _backpackIcon.gameObject.activeSelf ? _backpackIcon : _mercenaryStateIcon;
                }
            }
        }

        public override void Select()
        {
            // Passing null works because the pointer handlers never read the event data.
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        /// <summary>
        /// Must run before the panel is shown or clicked, since it stores the mercenary used by
        /// later clicks and the mode read by IsInteractable and the hover border. A null mercenary
        /// gives a card with only the profile name, a no-class label and hidden icons; the profile
        /// supplies the name key and the tooltip data.
        /// </summary>
        public void Initialize(SpaceTime spaceTime, Mercenary mercenary, MercenaryProfileRecord profile, Mode mode)
        {
            _mercenary = mercenary;
            _currentMode = mode;

            _mercenaryTooltipHandler.ShowBorder = mode == Mode.PanelSelectable;
            _rankTooltipHandler.ShowBorder = mode == Mode.PanelSelectable;
            // For any non-null mercenary, the state switch below overrides this default.
            _rankUnblocked.gameObject.SetActive(mercenary != null);

            _mercName.text = Localization.Get($"spec.{profile.Id}.name");
            if (mercenary == null || string.IsNullOrEmpty(mercenary.MercClassId))
            {
                _mercClass.text = Localization.Get("ui.label.noclass");
                _mercClass.color = Colors.DarkGreen;
            }
            else
            {
                _mercClass.text = Localization.Get($"class.{mercenary.MercClassId}.name");
                _mercClass.color = Colors.AltGreen;
            }

            if (mercenary != null)
            {
                _backpackIcon.Initialize(mercenary);
                _classIcon.Initialize(mercenary);
                _implantsIcon.Initialize(mercenary);
            }
            else
            {
                _backpackIcon.gameObject.SetActive(false);
                _classIcon.gameObject.SetActive(false);
                _implantsIcon.gameObject.SetActive(false);
            }

            // With a null mercenary the switch value is null, matches no case, and the visibility
            // set above stays. Cloning swaps the rank for its blocked variant and hides the three
            // item icons. The other states show them again, undoing any hiding left from an
            // earlier Initialize call.
            switch (mercenary?.State)
            {
                case MercenaryState.Cloning:
                    _rankUnblocked.gameObject.SetActive(false);
                    _rankBlocked.gameObject.SetActive(true);
                    _backpackIcon.gameObject.SetActive(false);
                    _classIcon.gameObject.SetActive(false);
                    _implantsIcon.gameObject.SetActive(false);
                    break;
                case MercenaryState.None:
                case MercenaryState.Healing:
                case MercenaryState.Training:
                    _rankUnblocked.gameObject.SetActive(true);
                    _rankBlocked.gameObject.SetActive(false);
                    _backpackIcon.gameObject.SetActive(true);
                    _classIcon.gameObject.SetActive(true);
                    _implantsIcon.gameObject.SetActive(true);
                    break;
            }

            // The state icon appears only while a process runs; its own Initialize computes the
            // progress fill from spaceTime.
            if (mercenary != null && mercenary.State != MercenaryState.None)
            {
                _mercenaryStateIcon.gameObject.SetActive(true);
                _mercenaryStateIcon.Initialize(spaceTime, mercenary);
            }
            else
            {
                _mercenaryStateIcon.gameObject.SetActive(false);
            }

            if (_mercenary != null)
            {
                // The rank sprite comes from the descriptor of the mercenary's rank perk, and the
                // cast requires that record to hold a PerkDescriptor.
                var rankDescr = (PerkDescriptor) Data.Perks.GetRecord(_mercenary.CreatureData.RankPerk.PerkId)
                    .ContentDescriptor;
                _rankIcon.sprite = rankDescr.Icon;
                UIHelper.SetNativeSizeX100(_rankIcon);
            }

            Localization.ActualizeFontAndSize(_mercName, TextContext.None);
            Localization.ActualizeFontAndSize(_mercClass, TextContext.None);

            _mercenaryTooltipHandler.Initialize(mercenary, profile);
            _rankTooltipHandler.Initialize(mercenary);

            // Exactly one layer takes input. In PanelSelectable mode the child icons are switched
            // off; in StateIconsSelectable mode they are switched on, while IsInteractable already
            // reports the panel itself as not focusable.
            switch (mode)
            {
                case Mode.PanelSelectable:
                    _backpackIcon.SetInteractable(false);
                    _classIcon.SetInteractable(false);
                    _implantsIcon.SetInteractable(false);
                    _mercenaryStateIcon.SetInteractable(false);
                    break;

                case Mode.StateIconsSelectable:
                    _backpackIcon.SetInteractable(true);
                    _classIcon.SetInteractable(true);
                    _implantsIcon.SetInteractable(true);
                    _mercenaryStateIcon.SetInteractable(true);
                    break;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The yellow hover border shows only when the panel itself is selectable, so hovering
            // in icon mode leaves it hidden.
            _yellowBorder.gameObject.SetActive(_currentMode == Mode.PanelSelectable);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _yellowBorder.gameObject.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Reports the profile id of the stored mercenary, so this relies on Initialize having
            // received a non-null mercenary.
            OnSelected(_mercenary.ProfileId);
        }

        /// <summary>
        /// The icon click handlers are wired once per object rather than in Initialize, so repeated
        /// Initialize calls do not stack subscriptions.
        /// </summary>
        private void Awake()
        {
            _backpackIcon.OnClicked += BackpackIconOnClicked;
            _classIcon.OnClicked += ClassIconOnClicked;
            _implantsIcon.OnClicked += ImplantsIconOnClicked;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clears the hover border so that a panel disabled and later re-enabled does not come
            // back highlighted.
            _yellowBorder.gameObject.SetActive(false);
        }

        private void BackpackIconOnClicked()
        {
            OnIconSelected(_mercenary, IconSelected.Backpack);
        }

        private void ClassIconOnClicked()
        {
            OnIconSelected(_mercenary, IconSelected.Class);
        }

        private void ImplantsIconOnClicked()
        {
            OnIconSelected(_mercenary, IconSelected.Implants);
        }

        /// <summary>
        /// Both events start with empty handlers, so invoking them needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action<string> OnSelected = _ => { };
        public event Action<Mercenary, IconSelected> OnIconSelected = (_, __) => { };

        public enum IconSelected
        {
            Backpack,
            Class,
            Implants
        }

        public enum Mode
        {
            PanelSelectable,
            StateIconsSelectable
        }
    }
}
