/*
 * Shows a damage or healing number that floats above a creature and fades out. Initialize sets the
 * text, color and optional wound icon, and records world-space start and end points above the
 * creature. Each LateUpdate advances the elapsed time, evaluates the fade and fly curves, projects
 * the interpolated point to the screen and moves the hint there under UI.ScreenRoot. Finished
 * becomes true once the elapsed time reaches _duration. CanMerge adds further hits on the same
 * creature into a running hint without restarting its motion.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class FlyingDamageHint : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private AnimationCurve _fadeCurve;

        [SerializeField]
        private AnimationCurve _flyCurve;

        [SerializeField]
        private float _duration;

        [SerializeField]
        private Image _woundIcon;

        [SerializeField]
        private TextMeshProUGUI _damageText;

        [SerializeField]
        private ItemPropertyIconSheet _iconSheet;

        [SerializeField]
        private Color _damageTextColor;

        private Creature _creature;
        private MapRenderer _mapRenderer;

        private Vector3 _rootPos;
        private Vector3 _rootDestPos;
        private float _time;
        private int _damage;
        private bool _isCrit;
        private string _wound;

        public bool Finished { get; private set; }

        public void Initialize(MapRenderer mapRenderer, Creature creature, int damage, bool isCrit, string wound)
        {
            _creature = creature;
            _mapRenderer = mapRenderer;

            _damage = damage;
            _isCrit = isCrit;
            _wound = wound;

            // A crit of 12 shows "12!" in yellow, a damage of -5 shows "+5" in green, and 7 shows
            // "7" in the configured color.
            _damageText.text = isCrit ? $"{damage}!" : (damage < 0 ? $"+{-damage}" : $"{damage}");
            _damageText.color = isCrit ? Colors.Yellow : (damage < 0 ? Colors.Green : _damageTextColor);
            _woundIcon.gameObject.SetActive(!string.IsNullOrEmpty(wound));
            if (!string.IsNullOrEmpty(wound))
            {
                // A crit uses the icon tagged "crit_" plus the wound; without a wound the icon is
                // hidden and the text is centered.
                _woundIcon.sprite = _iconSheet.GetSpriteByTag(isCrit ? $"crit_{wound}" : wound);
                _damageText.alignment = TextAlignmentOptions.CaplineLeft;
                _damageText.rectTransform.anchoredPosition = new Vector2(10, 0);
            }
            else
            {
                _damageText.alignment = TextAlignmentOptions.Capline;
                _damageText.rectTransform.anchoredPosition = new Vector2(0, 0);
            }


            // Start and end points are fixed at 0.42 and 0.5 units above the creature's 3D view
            // when the hint is created; they do not follow the creature later.
            _rootPos = creature.Creature3dView.transform.position + new Vector3(0, 0.42f, 0);
            _rootDestPos = creature.Creature3dView.transform.position + new Vector3(0, 0.5f, 0);
            _time = 0;
            Finished = false;
        }

        /// <summary>
        /// For another creature it returns false and changes nothing. Otherwise it adds the damage,
        /// keeps crit if either hit was a crit, keeps the newest non-empty wound, and rebuilds the
        /// visuals while restoring time and positions. For example, 4 then 3 shows "7", or "7!" if
        /// either hit was a crit.
        /// </summary>
        public bool CanMerge(Creature creature, int damage, bool isCrit, string wound)
        {
            if (_creature != creature)
            {
                return false;
            }

            _damage += damage;
            _isCrit |= isCrit;
            if (!string.IsNullOrEmpty(wound))
            {
                _wound = wound;
            }

            var savedTime = _time;
            var savedRootPos = _rootPos;
            var savedRootDestPos = _rootDestPos;
            Initialize(_mapRenderer, _creature, _damage, _isCrit, _wound);
            _time = savedTime;
            _rootPos = savedRootPos;
            _rootDestPos = savedRootDestPos;
            return true;
        }

        /// <summary>
        /// Drops the references to the creature and renderer; LateUpdate needs the renderer, so the
        /// hint should not update after this.
        /// </summary>
        public void Release()
        {
            _creature = null;
            _mapRenderer = null;
        }

        private void LateUpdate()
        {
            _time += Time.deltaTime;
            // Both curves are sampled in elapsed seconds rather than in a 0-to-1 fraction of
            // _duration.
            var fade = _fadeCurve.Evaluate(_time);
            var fly = _flyCurve.Evaluate(_time);

            var creaturePos = _mapRenderer.WorldToScreenPos(Vector3.Lerp(_rootPos, _rootDestPos, fly));
            _canvasGroup.alpha = fade;
            RecalculatePosition(creaturePos);

            if (_time >= _duration)
            {
                Finished = true;
            }
        }

        private void RecalculatePosition(Vector2 screenPosition)
        {
            Vector2 localPosition;
            // The camera is null, as Unity expects for a screen-space overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                UI.ScreenRoot,
                screenPosition,
                null,
                out localPosition
            );
            transform.localPosition = localPosition;
        }
    }
}
