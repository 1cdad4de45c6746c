/*
 * Layout block for a mercenary-class project. It runs the base initialization, then shows the
 * class icon from the class record's descriptor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumMercenaryClassLayoutBlock : MagnumProjectLayoutBlock
    {
        [SerializeField] private Image _classIcon;

        public override MagnumProjectType ProjectType => MagnumProjectType.MercenaryClass;

        public override void Initialize(MagnumProject project, Mercenaries mercenaries, int stepBonus, float levelLimitPercent, float overallMult)
        {
            base.Initialize(project, mercenaries, stepBonus, levelLimitPercent, overallMult);
            var record = Data.MercenaryClasses.GetRecord(project.DevelopId, true);
            // The record's ContentDescriptor must be a MercenaryClassDescriptor; any other type
            // makes this cast throw InvalidCastException.
            _classIcon.sprite = ((MercenaryClassDescriptor)record.ContentDescriptor).Icon;
            UIHelper.SetNativeSizeX100(_classIcon);
        }
    }
}
