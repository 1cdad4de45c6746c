/*
 * Holds a skip-cutscene button that is shown, made fully opaque and given navigation focus on
 * every enable, while Process always reports interruptProcessing as true.
 */
using DG.Tweening;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class ShuttleArrivalScreen : MonoBehaviour, IProcessable
    {
        [SerializeField]
        private SkipCutsceneButton _skipCutsceneButton;

        public SkipCutsceneButton SkipCutsceneButton => _skipCutsceneButton;

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }

        private void OnEnable()
        {
            _skipCutsceneButton.Show(false);
            _skipCutsceneButton.CanvasGroup.alpha = 1;
            UI.Navigation.Select(_skipCutsceneButton);
        }
    }
}
