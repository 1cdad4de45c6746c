/*
 * Builds on the base item layout. For a weapon whose record names no required ammo, it disables
 * the reload duration and magazine capacity parameter panels.
 */
namespace MELLAFEN
{
    public class MagnumWeaponLayoutBlock: MagnumItemLayoutBlock
    {
        public override void Initialize(MagnumProject project, Mercenaries mercenaries, int stepBonus, float levelLimitPercent, float overallMult)
        {
            base.Initialize(project, mercenaries, stepBonus, levelLimitPercent, overallMult);
            // The weapon record is fetched by the project's DevelopId. A null or empty
            // RequiredAmmo means the weapon has no ammo.
            bool hasAmmo = !string.IsNullOrEmpty(Data.Items.GetSimpleRecord<WeaponRecord>(project.DevelopId).RequiredAmmo);
            foreach(var panel in ParameterPanels)
            {
                if(hasAmmo == false)
                {
                    if(panel.ProjectParameter.ParameterName == nameof(WeaponRecord.ReloadDuration) ||
                        panel.ProjectParameter.ParameterName == nameof(WeaponRecord.MagazineCapacity))
                    {
                        panel.InitializeDisabled();
                    }
                }
            }
        }
    }
}
