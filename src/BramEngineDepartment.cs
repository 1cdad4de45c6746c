/*
 * Controls jumps into and out of Bramfatura from the fast access bar. A jump in starts a cooldown
 * measured in space time. While the ship is inside Bramfatura the cooldown is ignored, so it never
 * blocks the jump out.
 */
using System;

namespace MELLAFEN
{
    public class BramEngineDepartment : MagnumDepartment
    {
        [Save] private DateTime _cooldownTimer;

        public override bool AddToFastAccess       => true;
        public override bool IsAvailableAtTheMoment => true;
        /// <summary>
        /// True only outside Bramfatura while space time is before _cooldownTimer. The default
        /// DateTime value of a never-set timer makes it false.
        /// </summary>
        public bool           EngineInCooldown      => _spaceTime.Time < _cooldownTimer && !_travelMetadata.IsInBramfatura;
        public bool           CanJump               => IsActiveDepartment() && !EngineInCooldown;
        
        [Inject(false)]
        private readonly SpaceTime _spaceTime;
        
        public BramEngineDepartment()
        {}

        public BramEngineDepartment(string departmentId) : base(departmentId)
        {}

        public override bool IsOnCooldown() => !CanJump;

        /// <summary>
        /// Refused while travelling or when CanJump fails. The UI is reset to its default before
        /// any scenario starts.
        /// </summary>
        public override bool InvokeRequestAction()
        {
            if (!CanJump || _travelMetadata.IsInTravel)
            {
                return false;
            }
            
            UI.BackToDefault();

            if (_travelMetadata.IsInBramfatura)
            {
                // The queue check stops repeated presses from stacking jump-out scenarios; true is
                // still returned in that case.
                if (!SingletonMonoBehaviour<SpaceGameMode>.Instance.IsScenarioQueued<BramfaturaJumpOutScenario>())
                {
                    SingletonMonoBehaviour<SpaceGameMode>.Instance.RunScenarioByStoryId("Bramfatura_JumpOut");
                }
            }
            else
            {
                SingletonMonoBehaviour<SpaceGameMode>.Instance.RunScenarioByStoryId("Bramfatura_JumpIn");
                // Any fractional part of the cooldown duration is dropped by the int cast. The
                // timer starts at the jump in, not at the jump out.
                var cooldownHours = (int)_magnumSpaceship.BramEngCooldownDuration;
                _cooldownTimer = _spaceTime.Time.AddHours(cooldownHours);
            }
            
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            return true;
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }

            if (CanJump)
            {
                return Localization.Get("ui.magnum.tradeshuttle.ready");
            }
            
            if (EngineInCooldown)
            {
                var restTime = _cooldownTimer.Subtract(_spaceTime.Time);
                return FormatHelper.SafeFormat(Localization.Get("ui.magnum.tradeshuttle.cooldown"), FormatHelper.ToLocalizedDaysAndHours(restTime));
            }

            return string.Empty;
        }
    }
}
