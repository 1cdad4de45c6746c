/*
 * Shows one perk as an icon with a localized caption and raises Clicked with that perk's id when
 * it is clicked or confirmed. Hovering builds a perk tooltip once and leaving hides it again.
 * Select and Diselect send keyboard or gamepad focus through the same pointer handlers and also
 * drive the hover effect. Initialize has to run first, because the hover code shows a tooltip only
 * after Initialize has marked the panel as a perk.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN{
    public class MagnumProjectAbilityPanel  : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [ SerializeField ] Image _icon;
        [ SerializeField ] TextMeshProUGUI _caption;
        [ SerializeField ] CommonHover _hover;

        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check.
        /// </summary>
        public event Action<string> Clicked = a => { };

        bool       _createdTooltip;
        bool       _isPerk;
        string     _perkId;

        public override void Select() {
            // Null event data works here because neither pointer handler reads it.
            OnPointerEnter( null );
            _hover.OnPointerEnter( null );
        }

        public override void Diselect() {
            OnPointerExit( null );
            _hover.OnPointerExit( null );
        }

        public override void EvaluateConfirm() {
            Clicked( _perkId );
        }

        public void Initialize( string perkId ) {
            _isPerk = true;
            _perkId = perkId;

            var record = Data.Perks.GetRecord( perkId );
            var perk   = ( PerkDescriptor )( record.ContentDescriptor );
            _icon.sprite = perk.Icon;
            UIHelper.SetNativeSizeX100( _icon );
            // The caption key uses the perk id with its grade part removed, so every grade of a
            // perk shares one name.
            ConfigureCaption( "perk." + FormatHelper.ClearPerkGrades( perkId ) + ".name" );
        }

        public void OnPointerClick( PointerEventData eventData ) {
            Clicked( _perkId );
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound( SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick );
        }

        public void OnPointerEnter( PointerEventData eventData ) {
            if ( _isPerk ) {
                // The flag stops a second tooltip while one is open, and it lets the exit handler
                // hide only a tooltip that this panel built.
                if ( !_createdTooltip ) {
                    _createdTooltip = true;
                    var perkRecord = Data.Perks.GetRecord( _perkId );
                    SingletonMonoBehaviour<TooltipFactory>.Instance.BuildPerkTooltip( perkRecord );
                }
            }
        }

        public void OnPointerExit( PointerEventData eventData ) {
            if ( _createdTooltip ) {
                _createdTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
        }

        void ConfigureCaption( string captionTag ) {
            // The first letter of the localized name is coloured white, the whole string is
            // lower-cased, and then its first letter is made upper case again.
            _caption.text = FormatHelper.FirstLetterToUpperCase( FormatHelper.ColorFirstLetter( Localization.Get( captionTag ), Colors.White ).ToLower() );
            Localization.ActualizeFontAndSize( _caption, TextContext.IgnoreSize );
        }

        protected override void OnDisable() {
            base.OnDisable();
            // Disabling the object sends no pointer exit, so any tooltip still open is closed
            // here.
            this.OnPointerExit( null );
        }
    }
}
