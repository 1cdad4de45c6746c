/*
 * Shows one running project in a list: an icon set by one of three Initialize overloads, the
 * remaining time, a progress bar, and a marker when the project carries modifications.
 * ConfigureProject has to run before any hover, because the tooltip reads Project and, for
 * mercenary projects, the Mercenaries collection stored there. The cancel button's click is passed
 * on through Canceled together with the project. Navigation select, deselect and confirm go to the
 * cancel button, and select and deselect also show or hide the tooltip.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumProjectPanel : Navigable, IPointerEnterHandler, IPointerExitHandler {
        [ SerializeField ] Image _icon;
        [ SerializeField ] Image _modifiedIcon;
        [ SerializeField ] TextMeshProUGUI _caption;
        [ SerializeField ] Image _progressBar;
        [ SerializeField ] CommonButton _cancelButton;

        /// <summary>
        /// This is a public delegate field, not an event, so assigning to it replaces every
        /// listener; the empty default lets it be invoked without a null check.
        /// </summary>
        public System.Action<MagnumProject> Canceled = a => { };
        public MagnumProject Project { get; private set; }

        Mercenaries _mercenaries;
        bool _createdTooltip;

        public override void Select()
        {
            this._cancelButton.Select();
            this.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            this._cancelButton.Diselect();
            this.OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            this._cancelButton.EvaluateConfirm();
        }

        public void Initialize(BasePickupItemRecord record) {
	        this._icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(record.ItemDesc);
	        UIHelper.SetNativeSizeX100(this._icon );
        }

        public void Initialize(MercenaryClassRecord record) {
	        this._icon.sprite = ( ( MercenaryClassDescriptor ) record.ContentDescriptor ).SmallIcon;
	        UIHelper.SetNativeSizeX100(this._icon);
        }

        public void Initialize(MercenaryProfileRecord record) {
	        // A profile is shown by the icon of its talent perk.
	        var perkRecord = Data.Perks.GetRecord( record.TalentPerkId );
	        var perk = ( PerkDescriptor )( perkRecord.ContentDescriptor );
	        this._icon.sprite = perk.Icon;
	        UIHelper.SetNativeSizeX100(this._icon);
        }

        public void ConfigureProject(Mercenaries mercenaries, SpaceTime spaceTime, MagnumProject project) {
            this._mercenaries = mercenaries;
            this.Project = project;
            var timeSpan = project.FinishTime - spaceTime.Time;
            var timeSpan2 = project.FinishTime - project.StartTime;
            // Example: a project running from hour 0 to hour 10, seen at hour 4, has 6 of 10 hours
            // left, giving a progress of 0.4.
            var progress = 1.0 - timeSpan.TotalMinutes / timeSpan2.TotalMinutes;
            this.ConfigureModified( project.ModificationsCount );
            // The caption shows the time still remaining, not the time elapsed.
            this._caption.text = FormatHelper.ToLocalizedDaysAndHours( timeSpan.TotalHours );
            Localization.ActualizeFontAndSize( this._caption, TextContext.ButtonCaption );

            this._progressBar.fillAmount = (float) progress;
        }

        public void OnPointerEnter( PointerEventData eventData )
        {
            if ( !this._createdTooltip ) {
                // Item projects build an item tooltip and mercenary projects a mercenary tooltip;
                // Armors builds none and leaves the flag false, so the exit handler has nothing to
                // hide.
                switch ( this.Project.ProjectType ) {
                    case MagnumProjectType.RangeWeapon :
                    case MagnumProjectType.MeleeWeapon :
                    case MagnumProjectType.Armor :
                    case MagnumProjectType.Helmet :
                    case MagnumProjectType.Boots :
                    case MagnumProjectType.Leggings :
                        this._createdTooltip = true;
                        SingletonMonoBehaviour<TooltipFactory>.Instance.BuildItemTooltip( Data.Items.GetRecord( this.Project.CustomRecord.Id ) );
                        break;
                    case MagnumProjectType.Mercenary :
                        this._createdTooltip = true;
                        var merc = this._mercenaries.Get( this.Project.DevelopId );
                        SingletonMonoBehaviour<TooltipFactory>.Instance.BuildMercenaryTooltip( merc , Data.MercenaryProfiles.GetRecord( this.Project.CustomRecord.Id ) );
                        break;
                    case MagnumProjectType.Armors :
                        break;
                }
            }
        }

        public void OnPointerExit( PointerEventData eventData )
        {
            if ( _createdTooltip ) {
                this._createdTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
        }

        void ConfigureModified( int modifiedCount )
        {
            // Any nonzero count shows the marker, negative counts included.
            this._modifiedIcon.enabled = modifiedCount != 0;
        }
        
        private void Awake()
        {
            this._cancelButton.OnClick += new Action<CommonButton , int>(this.CancelButtonOnClick);
        }

        protected override void OnDisable() {
            base.OnDisable();
            // Disabling the object sends no pointer exit, so any tooltip still open is closed
            // here.
            this.OnPointerExit( null );
        }

        void CancelButtonOnClick( CommonButton arg1 , int arg2 )
        {
            this.Canceled( this.Project );
        }

    }
}
