/*
 * Shows one developable template (an item, a mercenary class or a mercenary profile) as a
 * selectable panel that reports clicks and shows a hover tooltip. The Initialize overloads set
 * DevelopId, the icon and the caption. ConfigureProject stores the project, its type and the
 * mercenary collection, and sets the modifications badge. The tooltip code in OnPointerEnter reads
 * ProjectType, Project and _mercenaries, and only ConfigureProject sets those. Pointer and
 * controller paths share one _createdTooltip flag, so a tooltip is built once per hover and hidden
 * on exit or disable.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumProjectTemplatePanel : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Starts as a no-op delegate, so invoking it with no handler attached does nothing instead
        /// of failing on null.
        /// </summary>
        public Action<MagnumProjectType, string> Clicked = (a, b) => { };
        [SerializeField] private Image _icon;
        [SerializeField] private Image _modifiedIcon;
        [SerializeField] private CommonHover _commonHover;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private TextMeshProUGUI _upgradesCount;

        public MagnumProjectType ProjectType { get; private set; }
        public MagnumProject Project { get; private set; }
        public string DevelopId { get; private set; }
        private Mercenaries _mercenaries;
        /// <summary>
        /// True only while this panel has built a tooltip. Repeated enters do not rebuild it, and
        /// exits only hide what this panel built.
        /// </summary>
        private bool _createdTooltip = false;


        /// <summary>
        /// Controller navigation reuses the pointer handlers with null event data and also drives
        /// the shared hover visual.
        /// </summary>
        public override void Select()
        {
            OnPointerEnter(null);
            _commonHover.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
            _commonHover.OnPointerExit(null);
        }

        /// <summary>
        /// Raises the same Clicked call as a pointer click but plays no click sound.
        /// </summary>
        public override void EvaluateConfirm()
        {
            Clicked(ProjectType, DevelopId);
        }

        public void Initialize(BasePickupItemRecord record)
        {
            DevelopId = record.Id;
            // The item icon is resolved from the record's item descriptor through ItemFactory,
            // with an argument of 1. The caption key has the form "item.<id>.name".
            _icon.sprite = ItemFactory.Instance.ResolveIcon(record.ItemDesc, 1);
            UIHelper.SetNativeSizeX100(_icon);
            ConfigureCaption("item." + record.Id + ".name");
        }

        public void Initialize(MercenaryClassRecord record)
        {
            DevelopId = record.Id;
            _icon.sprite = ((MercenaryClassDescriptor)record.ContentDescriptor).SmallIcon;
            UIHelper.SetNativeSizeX100(_icon);
            ConfigureCaption("class." + record.Id + ".name");
        }

        public void Initialize(MercenaryProfileRecord record)
        {
            DevelopId = record.Id;
            // A profile has no icon of its own here, so the icon comes from the descriptor of the
            // profile's talent perk.
            var perk = Data.Perks.GetRecord(record.TalentPerkId);
            _icon.sprite = ((PerkDescriptor)perk.ContentDescriptor).Icon;
            UIHelper.SetNativeSizeX100(_icon);
            ConfigureCaption("spec." + record.Id + ".name");
        }

        public void ConfigureProject(Mercenaries mercenaries, MagnumProject project, MagnumProjectType projectType)
        {
            _mercenaries = mercenaries;
            Project = project;
            ProjectType = projectType;
            // A null project counts as zero modifications, which hides the badge.
            if(project != null)
                ConfigureModified(project.ModificationsCount);
            else
                ConfigureModified(0);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Clicked(ProjectType, DevelopId);
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if(_createdTooltip)
                return;

            switch(ProjectType)
            {
                case MagnumProjectType.MeleeWeapon:
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.Armor:
                case MagnumProjectType.Helmet:
                case MagnumProjectType.Leggings:
                case MagnumProjectType.Boots:
                {
                    _createdTooltip = true;
                    // With a project, the tooltip shows the project's custom item record; without
                    // one it shows the base item found by DevelopId.
                    var record = Data.Items.GetRecord(Project != null ? Project.CustomRecord.Id : DevelopId);
                    TooltipFactory.Instance.BuildItemTooltip(record);
                    break;
                }
                case MagnumProjectType.Mercenary:
                {
                    _createdTooltip = true;
                    // The mercenary is looked up by DevelopId in the collection given to
                    // ConfigureProject, and the profile record is looked up under the same id.
                    Mercenary mercenary = _mercenaries.Get(DevelopId);
                    var mercenaryProfileRecord = Data.MercenaryProfiles.GetRecord(DevelopId);
                    TooltipFactory.Instance.BuildMercenaryTooltip(mercenary, mercenaryProfileRecord);
                    break;
                }
                // Armors, and any type not listed, build no tooltip and leave the flag false, so
                // the matching exit does nothing.
                case MagnumProjectType.Armors:
                    break;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // HideTooltip is only called when this panel created the tooltip.
            if (_createdTooltip)
            {
                TooltipFactory.Instance.HideTooltip();
                _createdTooltip = false;
            }
        }

        private void ConfigureCaption(string captionTag)
        {
            // The caption is localized, and its first letter is colored white.
            _caption.text = FormatHelper.ColorFirstLetter(Localization.Get(captionTag), Colors.White);
            Localization.ActualizeFontAndSize(_caption);
        }

        private void ConfigureModified(int modifiedCount)
        {
            // A count of zero hides both the badge icon and the number. A count of 3 shows both,
            // with the text "3".
            if(modifiedCount == 0)
            {
                _modifiedIcon.enabled = false;
                _upgradesCount.enabled = false;
            }
            else
            {
                _modifiedIcon.enabled = true;
                _upgradesCount.enabled = true;
                _upgradesCount.text = modifiedCount.ToString();
            }
        }

        /// <summary>
        /// Hides any tooltip this panel opened, so it does not stay on screen after the panel is
        /// disabled.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            OnPointerExit(null);
        }
    }
}
