/*
 * Department for the weapon station, listed in fast access. When its perk is owned, the request
 * action opens the SpaceshipScreen's development window for weapon projects and plays a click, and
 * the description shows a project count next to the WeaponStationMoreWeapon value from
 * MagnumProgression.
 */
namespace MELLAFEN
{
    public class WeaponStationDepartment : MagnumDepartment
    {
        [Inject(false)] private readonly MagnumProjects _magnumProjects;

        public override bool AddToFastAccess => true;

        public WeaponStationDepartment()
        {
        }

        public WeaponStationDepartment(string departmentId) : base(departmentId)
        {
        }

        public override bool InvokeRequestAction()
        {
            // Inactive means the linked perk is not purchased; the method returns false before
            // touching any UI.
            if (!IsActiveDepartment())
            {
                return false;
            }

            // The window is opened with the Weapons project type.
            UI.Get<SpaceshipScreen>().ShowActiveDevelopmentWindow(MagnumProjectType.Weapons);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick, false, 0);
            return true;
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                // An inactive department shows no description text.
                return string.Empty;
            }

            var availableProjectsCount = 0;
            // Counts projects whose type is Armors or Weapons; any other project type adds
            // nothing, so with two weapon, one armor and one other project the count is 3.
            foreach (var project in _magnumProjects.Values)
            {
                switch (project.ProjectType)
                {
                    case MagnumProjectType.Armors:
                    case MagnumProjectType.Weapons:
                        availableProjectsCount += 1;
                        break;
                }
            }

            return FormatHelper.SafeFormat(Localization.Get("ui.magnum.projects_available"), availableProjectsCount.ToString(), _magnumSpaceship.WeaponStationMoreWeapon.ToString());
        }
    }
}
