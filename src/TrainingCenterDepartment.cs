/*
 * Department for the training center. When active it opens the SpaceshipScreen's mercenary
 * selection for training, and its description reports how many mercenaries are currently training
 * against the limit derived from purchased perks.
 */
namespace MELLAFEN
{
    public class TrainingCenterDepartment : MagnumDepartment
    {
        [Inject(false)] private readonly Mercenaries _mercenaries;

        public override bool AddToFastAccess => true;

        public TrainingCenterDepartment()
        {
        }

        public TrainingCenterDepartment(string departmentId) : base(departmentId)
        {
        }

        public override bool InvokeRequestAction()
        {
            // An inactive department returns false and shows no UI and plays no sound.
            if (!IsActiveDepartment())
            {
                return false;
            }

            UI.Get<SpaceshipScreen>().SelectMercenaryForTraining(false);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick, false, 0);
            return true;
        }

        public override string GetDescription()
        {
            // Counts mercenaries in the Training state; with two training and a limit of 3, the
            // strings "2" and "3" fill the localized text.
            var operatorsOnTraining = 0;
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }

            foreach (var mercenary in _mercenaries.Values)
            {
                if (mercenary.State == MercenaryState.Training)
                {
                    operatorsOnTraining += 1;
                }
            }

            // The limit comes from MagnumProgression, so it reflects every purchased perk at the
            // moment of the call.
            return FormatHelper.SafeFormat(Localization.Get("ui.magnum.training_available"), operatorsOnTraining.ToString(), _magnumSpaceship.TrainingCenterOperatorsLimit.ToString());
        }
    }
}
