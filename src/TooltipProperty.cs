/*
 * Fills one tooltip row: a name, a value, an optional icon, a comparison arrow and, when the
 * EnchantedTooltip setting is on, a compared equipped value. The Initialize overloads set the
 * whole row at once. Empty resets it to a blank state, and the fluent setters, which return the
 * same instance, adjust single parts in a chain. Horizontal positions are rebuilt from values
 * captured in Awake, so Empty and OffsetRight rely on Awake having run first. Mission difficulty
 * is drawn as a bar of skulls instead of value text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TooltipProperty : MonoBehaviour
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Value;
        public TextMeshProUGUI EquippedValue;
        public Image Icon;
        public Image EquippedIcon;
        public Image DeltaArrow;
        public GameObject DifficultyBar;
        public Image[] DifficulltySkull;

        public Color ValueNormalColor;
        public Color ValueGreenColor;
        public Color ValueRedColor;
        public Color GreenSkullColor;
        public Color RedSkullColor;

        public Sprite RedArrowSprite;
        public Sprite GreenArrowSprite;
        public ItemPropertyIconSheet PropertySheet;

        /// <summary>
        /// Anchored x positions of Icon and Name recorded in Awake; OffsetRight and Empty rebuild
        /// positions from these.
        /// </summary>
        private float _defaultNameOffsetX;
        private float _defaultIconOffsetX;

        /// <summary>
        /// Row height set by Empty, and the least height SetMultilineName allows.
        /// </summary>
        [SerializeField] private float _minHeight;

        /// <summary>
        /// Direction of a value against the compared one: Higher shows a green arrow and green
        /// value, Lower shows red ones, and None hides the arrow.
        /// </summary>
        public enum ComprasionType
        {
            None,
            Higher,
            Lower
        }

        public void Initialize(ItemPropertyType propertyType, string tagToLocalize, string value, ComprasionType comprasionType = ComprasionType.None, bool rawTag = false, string eqValue = null)
        {
            ItemPropertyInfo propInfo = PropertySheet.GetInfo(propertyType);

            // Unless rawTag is set, the tag is looked up under the "ui.property." prefix.
            SetName(!rawTag ? (Localization.Get("ui.property." + tagToLocalize)).FirstLetterToUpperCase() : tagToLocalize.FirstLetterToUpperCase());
            SetNameColor(Colors.Green);

            if (propertyType == ItemPropertyType.MissionDifficulty)
            {
                // The value must be integer text here, because int.Parse throws otherwise.
                int difficulltyVal = int.Parse(value);
                foreach (var skull in DifficulltySkull)
                {
                    skull.color = GreenSkullColor;
                }
                // All skulls start green, then the last difficulty-count skulls turn red from the
                // end: with 5 skulls and difficulty 2, indices 4 and 3 are red and 0 to 2 stay
                // green.
                for (int i = DifficulltySkull.Length - 1; i >= DifficulltySkull.Length - difficulltyVal; i--)
                {
                    DifficulltySkull[i].GetComponent<Image>().color = RedSkullColor;
                }
                Value.gameObject.SetActive(false);
                EquippedValue.gameObject.SetActive(false);
                EquippedIcon.gameObject.SetActive(false);
                DifficultyBar.SetActive(true);
            }
            else
            {
                DifficultyBar.SetActive(false);
                Value.gameObject.SetActive(true);
                Value.text = value;                

                // The equipped value appears only when one is passed and the EnchantedTooltip
                // setting is on; the equipped icon stays hidden either way, and DrawCompareIcon
                // can show it later.
                if (eqValue != null && SingletonMonoBehaviour<GameSettings>.Instance.EnchantedTooltip)
                {
                    EquippedValue.gameObject.SetActive(true);
                    EquippedIcon.gameObject.SetActive(false);
                    EquippedValue.text = eqValue;
                    EquippedValue.color = ValueNormalColor;
                    Localization.ActualizeFontAndSize(EquippedValue, TextContext.TooltipProperty);
                }
                else
                {
                    EquippedValue.gameObject.SetActive(false);
                    EquippedIcon.gameObject.SetActive(false);
                }
            }

            Icon.sprite = propInfo.Icon;
            // The icon is hidden when the sheet has no sprite for this property.
            Icon.enabled = Icon.sprite != null;
            Icon.SetNativeSize();
            Localization.ActualizeFontAndSize(Value, TextContext.TooltipProperty);
            Name.color = Colors.Green;

            if (comprasionType != ComprasionType.None)
            {
                DeltaArrow.gameObject.SetActive(true);
                DeltaArrow.sprite = comprasionType == ComprasionType.Higher ? GreenArrowSprite : RedArrowSprite;
                Value.color = comprasionType == ComprasionType.Higher ? ValueGreenColor : ValueRedColor;
            }
            else
            {
                DeltaArrow.gameObject.SetActive(false);
                Value.color = ValueNormalColor;
            }
        }

        /// <summary>
        /// Name-only row: clears both value texts, hides the icon, bar and arrow, and colors the
        /// name green and the empty value white.
        /// </summary>
        public void Initialize(string content)
        {
            Value.text = string.Empty;
            EquippedValue.text = string.Empty;
            Icon.enabled = false;
            DifficultyBar.SetActive(false);
            Value.gameObject.SetActive(true);

            DeltaArrow.gameObject.SetActive(false);

            SetName(content);
            SetNameColor(Colors.Green);
            SetValueColor(Colors.White);
        }

        /// <summary>
        /// Returns the row to a blank state: empty texts, hidden extras, zero line spacing, icon
        /// and name at their Awake positions and a height of _minHeight; returns this for chaining.
        /// </summary>
        public TooltipProperty Empty()
        {
            Name.text = string.Empty;
            Value.text = string.Empty;

            Name.lineSpacing = 0;
            EquippedValue.gameObject.SetActive(false);
            EquippedIcon.gameObject.SetActive(false);
            Icon.enabled = false;
            DifficultyBar.SetActive(false);
            Value.gameObject.SetActive(true);
            DeltaArrow.gameObject.SetActive(false);
            Icon.rectTransform.anchoredPosition = new Vector2(_defaultIconOffsetX, Icon.rectTransform.anchoredPosition.y);
            Name.rectTransform.anchoredPosition = new Vector2(_defaultNameOffsetX, Name.rectTransform.anchoredPosition.y);

            RectTransform rect = transform as RectTransform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, _minHeight);

            return this;
        }        

        public TooltipProperty SetIcon(string iconTag)
        {
            Icon.sprite = Data.TooltipIcons.GetSpriteByTag(iconTag);
            Icon.enabled = Icon.sprite != null;
            Icon.SetNativeSize();
            return this;
        }

        public TooltipProperty SetName(string val)
        {
            Name.alignment = TextAlignmentOptions.CaplineLeft;
            // The height is set to 50 before the text changes; ForceMeshUpdate then lays out the
            // new text so GetPreferredValues gives the height it needs, which becomes the final
            // height.
            Name.rectTransform.sizeDelta = new Vector2(Name.rectTransform.sizeDelta.x, 50f);
            Name.text = val.FirstLetterToUpperCase();
            Localization.ActualizeFontAndSize(Name, TextContext.TooltipProperty);
            Name.ForceMeshUpdate();
            Name.rectTransform.sizeDelta = new Vector2(Name.rectTransform.sizeDelta.x, Name.GetPreferredValues().y);
            return this;
        }

        public TooltipProperty SetMultilineName(string val)
        {
            Name.alignment = TextAlignmentOptions.TopLeft;
            Name.rectTransform.sizeDelta = new Vector2(Name.rectTransform.sizeDelta.x, 50f);
            // Like SetName but top aligned, with br tags turned into line breaks by
            // ConvertBrToNewLine.
            Name.text = val.FirstLetterToUpperCase().ConvertBrToNewLine();
            Localization.ActualizeFontAndSize(Name, TextContext.TooltipProperty);
            Name.ForceMeshUpdate();
            Name.rectTransform.sizeDelta = new Vector2(Name.rectTransform.sizeDelta.x, Name.GetPreferredValues().y);

            RectTransform rect = transform as RectTransform;
            // The row grows with the name but never below _minHeight: a name 90 high with
            // _minHeight 40 gives a row 90 high.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.Max(_minHeight, Name.rectTransform.sizeDelta.y));

            return this;
        }

        public void SetNameLineSpacing(float offset)
        {
            Name.lineSpacing = offset;
        }

        public TooltipProperty LocalizeName(string tag)
        {
            return SetName(Localization.Get(tag));
        }
        
        public TooltipProperty SetValue(string val, bool firstLetterToUpperCase = true)
        {
            Value.text = firstLetterToUpperCase ? val.FirstLetterToUpperCase() : val;
            Localization.ActualizeFontAndSize(Name, TextContext.TooltipProperty);
            return this;
        }

        public TooltipProperty SetValue(int val)
        {
            return SetValue(val.ToString());
        }


        /// <summary>
        /// Row from a given sprite and already localized text; unlike the other overloads it sets
        /// no colors and does not touch the equipped value's visibility.
        /// </summary>
        public void Initialize(Sprite propertySprite, string content, string value)
        {
            Name.text = content.FirstLetterToUpperCase();
            Value.text = value;
            EquippedValue.text = string.Empty;
            Localization.ActualizeFontAndSize(Name, TextContext.TooltipProperty);
            Localization.ActualizeFontAndSize(Value, TextContext.TooltipProperty);

            if (propertySprite != null)
            {
                Icon.sprite = propertySprite;
                Icon.enabled = true;
                Icon.SetNativeSize();
            }
            else
            {
                Icon.enabled = false;
            }

            DifficultyBar.SetActive(false);            
            Value.gameObject.SetActive(true);
            DeltaArrow.gameObject.SetActive(false);            
        }

        public void Initialize(ItemPropertyType propertyType, string value, ComprasionType comprasionType = ComprasionType.None, string eqValue = null)
        {
            // Uses the enum name as the tag, so MissionDifficulty looks up
            // "ui.property.MissionDifficulty".
            Initialize(propertyType, propertyType.ToString(), value, comprasionType, false, eqValue);
        }

        /// <summary>
        /// Runs action on this row only when val is true, so conditional steps can stay inside a
        /// setter chain.
        /// </summary>
        public TooltipProperty If(bool val, Action<TooltipProperty> action)
        {
            if (val && action != null)
                action(this);
            return this;
        }

        public TooltipProperty SetNameColor(Color color)
        {
            Name.color = color;
            return this;
        }

        public TooltipProperty SetValueColor(Color color)
        {
            Value.color = color;
            return this;
        }

        public TooltipProperty SetTextColor(Color color)
        {
            Value.color = color;
            Name.color = color;
            return this;
        }

        /// <summary>
        /// The text is always set, but it is shown only when the EnchantedTooltip setting is on.
        /// </summary>
        public TooltipProperty SetComparsionValue(string eqValue)
        {
            EquippedValue.text = eqValue;
            EquippedValue.color = ValueNormalColor;
            EquippedValue.gameObject.SetActive(SingletonMonoBehaviour<GameSettings>.Instance.EnchantedTooltip);
            Localization.ActualizeFontAndSize(EquippedValue, TextContext.TooltipProperty);
            return this;
        }


        public TooltipProperty Compare(float val1, float val2)
        {
            // Values within Mathf.Epsilon count as equal and leave the arrow and colors as they
            // are; otherwise 12 against 10 gives Higher and 10 against 12 gives Lower.
            if (Math.Abs(val1 - val2) < Mathf.Epsilon)
                return this;

            if (val1 > val2)
                return Compare(ComprasionType.Higher);

            return Compare(ComprasionType.Lower);
        }

        public TooltipProperty Compare(ComprasionType comprasionType)
        {
            if (comprasionType != ComprasionType.None)
            {
                DeltaArrow.gameObject.SetActive(true);
                DeltaArrow.sprite = comprasionType == ComprasionType.Higher ? GreenArrowSprite : RedArrowSprite;
                Value.color = comprasionType == ComprasionType.Higher ? ValueGreenColor : ValueRedColor;
            }
            else
            {
                // None hides the arrow and the equipped icon but leaves the color of Value
                // unchanged.
                EquippedIcon.gameObject.SetActive(false);
                DeltaArrow.gameObject.SetActive(false);
            }
            return this;
        }

        public TooltipProperty DrawCompareIcon(string iconTag)
        {
            EquippedIcon.sprite = Data.TooltipIcons.GetSpriteByTag(iconTag);
            // Shown only when the setting is on and a sprite was found for the tag.
            EquippedIcon.gameObject.SetActive(SingletonMonoBehaviour<GameSettings>.Instance.EnchantedTooltip && EquippedIcon.sprite != null);
            EquippedIcon.SetNativeSize();
            return this;
        }

        /// <summary>
        /// Offsets count from the Awake positions, not the current ones, so calling OffsetRight(20)
        /// twice leaves both at their default plus 20.
        /// </summary>
        public TooltipProperty OffsetRight(int offsetX)
        {
            Icon.rectTransform.anchoredPosition = new Vector2(_defaultIconOffsetX + offsetX, Icon.rectTransform.anchoredPosition.y);
            Name.rectTransform.anchoredPosition = new Vector2(_defaultNameOffsetX + offsetX, Name.rectTransform.anchoredPosition.y);
            return this;
        }

        private void Awake()
        {
            // Must run before Empty or OffsetRight, because until then both defaults are zero.
            _defaultIconOffsetX = Icon.rectTransform.anchoredPosition.x;
            _defaultNameOffsetX = Name.rectTransform.anchoredPosition.x;
        }


    }
}
