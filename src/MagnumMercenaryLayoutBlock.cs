/*
 * Layout block for a mercenary project. It picks which mercenary id the re-clone action refers to,
 * shows the re-clone button only when that mercenary can be re-cloned, and chooses a male or
 * female silhouette from the actor's gender. A button click forwards the id through
 * NotifyReCloneRequested and hides the button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumMercenaryLayoutBlock : MagnumProjectLayoutBlock
    {
        [SerializeField] private Image _character;
        [SerializeField] private Sprite _maleSprite;
        [SerializeField] private Sprite _femaleSprite;
        [SerializeField] private CommonButton _reCloneBtn;

        private string _mercenaryId;

        public override MagnumProjectType ProjectType => MagnumProjectType.Mercenary;

        public override void Initialize(MagnumProject project, Mercenaries mercenaries, int stepBonus, float levelLimitPercent, float overallMult)
        {
            base.Initialize(project, mercenaries, stepBonus, levelLimitPercent, overallMult);

            // Prefers a "<DevelopId>_custom" mercenary when one exists. For example, DevelopId "a"
            // resolves to "a_custom" if that mercenary exists, otherwise to "a". Only the re-clone
            // logic uses this id; the profile lookup below still uses DevelopId.
            _mercenaryId = mercenaries.IsMercenaryExist(project.DevelopId + "_custom") ? project.DevelopId + "_custom" : project.DevelopId;

            var profileRecord = Data.MercenaryProfiles.GetRecord(project.DevelopId, true);
            var actorRecord = Data.Actors.GetRecord(profileRecord.ActorId, true);

            var canBeReCloned = MercenarySystem.CanBeReCloned(mercenaries, _mercenaryId);
            _reCloneBtn.gameObject.SetActive(canBeReCloned);
            
            if (canBeReCloned)
            {
                // Subscribes only when the button is shown; OnDisable removes the handler.
                _reCloneBtn.OnClick += ReCloneButtonClicked;
            }

            _character.sprite = actorRecord.Gender == Gender.Male ? _maleSprite : _femaleSprite;
            UIHelper.SetNativeSizeX100(_character);
        }

        private void ReCloneButtonClicked(CommonButton arg1, int arg2)
        {
            NotifyReCloneRequested(_mercenaryId);
            // Hides the button after one request, so the same request cannot be sent twice from
            // this block.
            _reCloneBtn.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Removing a handler that was never added leaves a C# delegate unchanged, so this also
            // holds for blocks whose button was hidden.
            _reCloneBtn.OnClick -= ReCloneButtonClicked;
        }
    }
}
