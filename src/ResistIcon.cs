/*
 * Shows one resistance as an icon, an optional number, a background sprite and a hover tooltip.
 * Each Initialize overload stores the rounded value, the resistance key and the immune flag, then
 * calls SetupIconAndBackground, which picks the sprites and text from the damage-type descriptor
 * for that key. The list-based overload also builds the tooltip text from every damage type that
 * includes this resistance. Pointer enter and exit, navigation Select and Diselect, and OnDisable
 * all go through the same two handlers. These toggle the border and use _showedTooltip so the
 * shared tooltip is shown or hidden once per hover.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ResistIcon : Navigable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _count;
        [SerializeField] private Image _selectedBorder;
        [SerializeField] private Image _bg;
        [SerializeField] private Sprite _bgActive;
        [SerializeField] private Sprite _bgInactive;

        /// <summary>
        /// Built only by the list-based Initialize; the float overload leaves whatever text an
        /// earlier call stored.
        /// </summary>
        private string _tooltipText;
        private bool _showedTooltip;

        /// <summary>
        /// Text shown in _count; it is "0" whenever the count label is hidden.
        /// </summary>
        private string _val;

        private int _resistValue;
        private string _resist;
        private bool _isImmune;

        public override void Select()
        {
            // Navigation reuses the pointer handler with null event data, which the handler never
            // reads.
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
        }

        /// <summary>
        /// Takes the percent of the first entry whose damage equals resist and rounds it, so 24.6
        /// is stored as 25. Immunity counts only when the list is given and contains the key; null
        /// immunities mean not immune.
        /// </summary>
        public void Initialize(string resist, List<DmgResist> currentResists, List<string> immunities = null)
        {
            // compare of int numbers
            _resistValue = Mathf.RoundToInt(
                currentResists.FirstOrDefault(r => r.damage == resist).resistPercent
            );
            _resist = resist;
            _isImmune = immunities?.Contains(resist) ?? false;
            _tooltipText = GetCombinedLineTooltip(currentResists, immunities);
            SetupIconAndBackground();
        }

        /// <summary>
        /// Used where only a bare value is known: the key is never immune and no tooltip text is
        /// built here.
        /// </summary>
        public void Initialize(string resist, float value)
        {
            _resistValue = Mathf.RoundToInt(value);
            _resist = resist;
            _isImmune = false;
            SetupIconAndBackground();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Hides the tooltip if the icon is switched off while hovered, since no exit event
            // would follow.
            OnPointerExit(null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _selectedBorder.gameObject.SetActive(true);
            // The flag keeps repeated enter calls, for example a hover followed by navigation
            // Select, from asking the factory to show the tooltip twice.
            if (!_showedTooltip)
            {
                _showedTooltip = true;
                SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(_tooltipText);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _selectedBorder.gameObject.SetActive(false);
            // Calls hide only when this icon showed the tooltip, so an exit without a prior enter
            // leaves the factory untouched.
            if (_showedTooltip)
            {
                _showedTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
            }
        }

        private void SetupIconAndBackground()
        {
            var damageTypeDescriptor =
                (DamageTypesDescriptor) Data.DamageTypes.GetRecord(_resist).ContentDescriptor;

            // Immunity wins over the value: an immune key gets the immune icon and the active
            // background even if its percent is zero.
            if (_isImmune)
            {
                _icon.sprite = damageTypeDescriptor.ImmuneResistTypeIcon;
                _bg.sprite = _bgActive;
                _count.enabled = false;
                _val = "0";
            }
            else
            {
                // Zero or negative values count as no resistance: for example, -10 shows the
                // no-resist icon, an inactive background and no number.
                if (_resistValue <= 0f)
                {
                    _icon.sprite = damageTypeDescriptor.NoResistTypeIcon;
                    _bg.sprite = _bgInactive;
                    _count.enabled = false;
                    _val = "0";
                }
                else
                {
                    _icon.sprite = damageTypeDescriptor.ResistTypeIcon;
                    _bg.sprite = _bgActive;
                    _count.enabled = true;
                    _val = _resistValue.ToString();
                    _count.text = _val;
                }
            }

            // Resizes the image to the sprite just assigned.
            _icon.SetNativeSize();
        }

        private string GetCombinedLineTooltip(List<DmgResist> currentResists, List<string> immunities)
        {
            StringBuilder stringBuilder = new StringBuilder();

            int counter = 0;
            // Writes one line per damage type whose ResistTypes include this key. The counter puts
            // a line break before every line except the first.
            foreach (var damageType in Data.DamageTypes.Records.Where(d => d.ResistTypes.Contains(_resist)))
            {
                if (counter++ > 0)
                {
                    stringBuilder.AppendLine();
                }

                string currentLineTooltip;
                // If every resistance the damage type relies on is an immunity, the line is the
                // immune text without a value.
                if (immunities != null && damageType.ResistTypes.All(r => immunities.Contains(r)))
                {
                    // total immunity
                    currentLineTooltip = string.Format(
                        FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.immune." + damageType.Id + ".tooltip")));
                }
                else
                {
                    // The weakest non-immune resistance sets the shown value. Example: with
                    // ResistTypes fire and cold, fire immune and cold at 30, the minimum is 30.
                    // That value goes through CalculatePercentResist and To100Percent into the
                    // resist text.
                    var maxResistPercent = float.MaxValue;
                    foreach (var includedResist in damageType.ResistTypes)
                    {
                        // if total immunity masked, we take into account only part of all resists
                        var resist = currentResists.FirstOrDefault(r => r.damage == includedResist);
                        if (immunities == null || !immunities.Contains(includedResist))
                        {
                            maxResistPercent = Mathf.Min(maxResistPercent, resist.resistPercent);
                        }
                    }

                    if (maxResistPercent == float.MaxValue)
                    {
                        // every child is immunity, so I shold use immunity resist line
                        currentLineTooltip = FormatHelper.SafeFormat(
                            FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.immune." + damageType.Id + ".tooltip")));
                    }
                    else
                    {
                        var resistPercent = DamageSystem.CalculatePercentResist(maxResistPercent);
                        currentLineTooltip = FormatHelper.SafeFormat(
                            FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.resist." + damageType.Id + ".tooltip")),
                            FormatHelper.To100Percent(resistPercent)
                        );
                    }
                }

                stringBuilder.Append(currentLineTooltip);
            }

            return stringBuilder.ToString();
        }
    }
}
