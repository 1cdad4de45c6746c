/*
 * Opens the development window for mercenary class projects from the fast access bar and
 * summarises them. When active, InvokeRequestAction shows the window filtered to
 * MagnumProjectType.MercenaryClass with a click sound. GetDescription counts projects of that type
 * and formats the count with the spaceship's MemoryDefragClassesToUpgrade value. When inactive,
 * they return false and an empty string.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class MemoryDefragDepartment : MagnumDepartment
    {
        public override bool AddToFastAccess => true;
        
        [Inject(false)] private readonly MagnumProjects       _magnumProjects;
        
        public MemoryDefragDepartment()
        {}

        public MemoryDefragDepartment(string departmentId) : base(departmentId)
        {}
        
        public override bool InvokeRequestAction()
        {
            if (!IsActiveDepartment())
            {
                return false;
            }

            UI.Get<SpaceshipScreen>().ShowActiveDevelopmentWindow(MagnumProjectType.MercenaryClass);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            return true;
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }

            // Only MercenaryClass projects count; plain Mercenary projects are counted by
            // GenomeEditorDepartment.
            var mercenariesAvailable = 0;
            foreach (var project in _magnumProjects.Values)
            {
                if (project.ProjectType == MagnumProjectType.MercenaryClass)
                {
                    mercenariesAvailable++;
                }
            }
            return FormatHelper.SafeFormat(
                Localization.Get("ui.magnum.projects_available"), mercenariesAvailable.ToString(), _magnumSpaceship.MemoryDefragClassesToUpgrade.ToString());
        }
    }
}
