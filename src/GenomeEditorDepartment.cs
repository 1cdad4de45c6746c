/*
 * Opens the development window for mercenary projects from the fast access bar and summarises
 * them. When active, InvokeRequestAction shows the window filtered to MagnumProjectType.Mercenary
 * with a click sound. GetDescription counts projects of that exact type and formats the count with
 * the spaceship's GenomeEditorOperatorsToUpgrade value. When inactive, they return false and an
 * empty string.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class GenomeEditorDepartment : MagnumDepartment
    {
        public override bool AddToFastAccess => true;
        
        [Inject(false)] private readonly MagnumProjects       _magnumProjects;
        
        public GenomeEditorDepartment()
        {}

        public GenomeEditorDepartment(string departmentId) : base(departmentId)
        {}

        public override bool InvokeRequestAction()
        {
            if (!IsActiveDepartment())
            {
                return false;
            }

            UI.Get<SpaceshipScreen>().ShowActiveDevelopmentWindow(MagnumProjectType.Mercenary);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            return true;
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }
            
            // Only exact Mercenary projects count; MercenaryClass projects are counted by
            // MemoryDefragDepartment.
            var mercenariesAvailable = 0;
            foreach (var project in _magnumProjects.Values)
            {
                if (project.ProjectType == MagnumProjectType.Mercenary)
                {
                    mercenariesAvailable++;
                }
            }
            
            return FormatHelper.SafeFormat(
                Localization.Get("ui.magnum.projects_available"), mercenariesAvailable.ToString(), _magnumSpaceship.GenomeEditorOperatorsToUpgrade.ToString());
        }
    }
}
