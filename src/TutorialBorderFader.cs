/*
 * Makes a tutorial highlight border pulse while it is enabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TutorialBorderFader : MonoBehaviour
    {
        [SerializeField] private Image _border;
        
        private void OnEnable()
        {
            // Kills earlier tweens so that re-enabling does not stack fades, then fades from white
            // to transparent in 0.35 s and back again, endlessly.
            _border.DOKill();
            _border.color = Color.white;
            
            _border.DOFade(0f, 0.35f)
                .SetLoops(-1, LoopType.Yoyo);
        }
    }
}
