/*
 * Shows one project ability that the player can change, and opens the selection window, which
 * reports back through AbilitySelected. For Talent parameters, Initialize records the current
 * talent as the original and displays it. Weapon trait parameters show "none" and have no original
 * value. ModificationsCount is 0 while the value is unchanged, -1 when a mercenary project returns
 * to its profile's talent, and 1 otherwise. The value turns yellow whenever that count is nonzero.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN{
    public class MagnumProjectSelectAbilityParameterPanel : MagnumProjectParameterPanel, IPointerEnterHandler, IPointerExitHandler, ISelectAbilityListener {
        [ SerializeField ] Image _icon;
        [ SerializeField ] TextMeshProUGUI _value;
        [ SerializeField ] MagnumParameterModifyButton _selectButton;
        [ SerializeField ] MagnumProjectSelectAbilityWindow _selectAbilityWindow;
        private string _origValue;
        private string _currentValue;
        bool _createdTooltip;
        public override int ModificationsCount {
            get {
                // For trait parameters both values start null, so the count stays 0 until
                // something is chosen.
                if ( _currentValue == _origValue ) {
                    return 0;
                }

                // Example: original talent "y" and profile talent "x"; choosing x gives -1, which
                // hands back one modification.
                if ( _project.ProjectType == MagnumProjectType.Mercenary ) {
                    var profile = Data.MercenaryProfiles.GetRecord( _project.DevelopId );
                    if ( profile.TalentPerkId == _currentValue ) {
                        return -1;
                    }
                }

                return 1;
            }
        }

        public string OriginalAbility => _origValue;

        public override void Initialize( IProjectLayoutBlock layoutBlock , MagnumProject project ,
            int stepBonus, float levelLimit, float overallMult ) {
            base.Initialize( layoutBlock , project , stepBonus, levelLimit, overallMult );
            MagnumProjectParameterType parameterType = this._projectParameter.ParameterType;
            switch ( parameterType ) {
            case MagnumProjectParameterType.RangeWeaponTrait: 
            case MagnumProjectParameterType.MeleeWeaponTrait:
                // Weapon traits start as "none" with no original value to
                // compare against.
                this._value.text = Localization.Get( "ui.label.none" );
                Localization.ActualizeFontAndSize( _value );

                break;
            case MagnumProjectParameterType.Talent : 
                var abilId = ( string )project.GetParameterCurrentValue( _projectParameter );
                _origValue = abilId;
                // _origValue is set first, so this call finds no change and draws the name in
                // green; if the limit is already reached, AbilitySelected returns early and
                // neither the value nor the text is set.
                this.AbilitySelected( abilId );

                break;
            }
            _icon.sprite = Data.TooltipIcons.GetSpriteByTag( this._iconId );
            _icon.SetNativeSize();

            this._selectButton.InitializePlus(false);
        }

        public override string GetCurrentValue() {
            return this._currentValue;
        }

        public void AbilitySelected(string val ) {
            if ( IsLimitReached() ) {
                return;
            }

            _currentValue = val;
            // Trait choices store the chosen id, but only Talent parameters update the text.
            if ( this._projectParameter.ParameterType == MagnumProjectParameterType.Talent ) {
                var abilId = _currentValue;
                this._value.text = Localization.Get("perk." + abilId + ".name");
            }

            // The colour comes from the count, so a mercenary's return to its profile talent shows
            // yellow as well.
            this._value.color = ModificationsCount == 0 ? Colors.Green : Colors.Yellow;
            Localization.ActualizeFontAndSize( _value );
        }

        public void OnPointerEnter( PointerEventData eventData )
        {
            if ( this._projectParameter.ParameterType == MagnumProjectParameterType.Talent ) {
                // The tooltip describes the currently chosen talent, not the original one.
                _createdTooltip = true;
                var abilId = _currentValue;
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildPerkTooltip( Data.Perks.GetRecord( abilId ) );
            }
        }

        public void OnPointerExit( PointerEventData eventData )
        {
            if ( this._createdTooltip ) {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
            this._createdTooltip = false;
        }
        
        void Awake() {
            // Subscribing once in Awake keeps repeated Initialize calls from adding the handler
            // again.
            this._selectButton.Button.OnClick +=new Action<CommonButton , int>(this.ButtonOnClick);
        }

        void ButtonOnClick( CommonButton obj , int clickCount ) {
            _selectAbilityWindow.Show( this._projectParameter, this );
        }
        void OnDisable() {
            // Disabling the object sends no pointer exit, so any tooltip still open is closed
            // here.
            this.OnPointerExit( null );
        }
    }
}
