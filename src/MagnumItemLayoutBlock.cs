/*
 * Layout block for an item project. After the base initialization, it looks up the item record by
 * the project's DevelopId and shows the item's icon twice: as the main image and as an outline
 * image, each sized through UIHelper.SetNativeSizeX with 300.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumItemLayoutBlock : MagnumProjectLayoutBlock
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _outlineIcon;
        [SerializeField] private MagnumProjectType _projectType;

        /// <summary>
        /// The type comes from the inspector, so one prefab class can serve any project type that
        /// shows an item icon.
        /// </summary>
        public override MagnumProjectType ProjectType => _projectType;

        public override void Initialize(MagnumProject project, Mercenaries mercenaries, int stepBonus, float levelLimitPercent, float overallMult)
        {
            base.Initialize(project, mercenaries, stepBonus, levelLimitPercent, overallMult);
            var itemRecord = Data.Items.GetRecord(project.DevelopId, true);
            _icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(itemRecord.ItemDesc);
            UIHelper.SetNativeSizeX(_icon, 300f);
            _outlineIcon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(itemRecord.ItemDesc);
            UIHelper.SetNativeSizeX(_outlineIcon, 300f);
        }
    }
}
