/*
 * Opens the armor development window from the fast access bar and reports how many armor-related
 * projects are listed. Both actions do nothing when the department is inactive. The description
 * pairs the project count with the spaceship's ArmorStationMoreArmors value through a localized
 * template.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ArmorStationDepartment : MagnumDepartment
    {
        public override bool AddToFastAccess => true;
        
        [Inject(false)] private readonly MagnumProjects       _magnumProjects;
        
        public ArmorStationDepartment()
        {}

        public ArmorStationDepartment(string departmentId) : base(departmentId)
        {}
        
        /// <summary>
        /// Returns false without touching the UI when inactive. Otherwise it shows the development
        /// window filtered to MagnumProjectType.Armors, plays a click and reports true.
        /// </summary>
        public override bool InvokeRequestAction()
        {
            if (!IsActiveDepartment())
            {
                return false;
            }
            
            UI.Get<SpaceshipScreen>().ShowActiveDevelopmentWindow(MagnumProjectType.Armors);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            return true;
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }
            
            // The count runs over all projects in _magnumProjects; with two helmet projects and
            // one boots project the template receives 3.
            var armorsAvailable = 0;
            // Armor, helmet, leggings and boots projects all count; every other project type is
            // ignored.
            foreach (var project in _magnumProjects.Values)
            {
                if (project.ProjectType is 
                    MagnumProjectType.Armor or 
                    MagnumProjectType.Helmet or 
                    MagnumProjectType.Leggings or 
                    MagnumProjectType.Boots)
                {
                    armorsAvailable++;
                }
            }
            
            return FormatHelper.SafeFormat(
                Localization.Get("ui.magnum.projects_available"), armorsAvailable.ToString(), _magnumSpaceship.ArmorStationMoreArmors.ToString());
        }
    }
}
