/*
 * Screen-space marker for a ship module that follows a world-space transform. Initialize stores
 * the module id, the camera and the bone, sets the caption, and snaps the marker into place.
 * LateUpdate then re-snaps it every frame. Hovering or selecting raises the marker above its
 * siblings and shows a caption block placed next to the button. A button click raises OnClicked
 * with the module id.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumModulePoint : Navigable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private CommonButton _button;
        [SerializeField] private RectTransform _captionBlock;
        [SerializeField] private TMPro.TextMeshProUGUI _caption;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _hasUpgradesBgSprite;

        /// <summary>
        /// Both are set only by Initialize; LateUpdate uses them every frame, so Initialize must
        /// run before the object is active.
        /// </summary>
        private Camera _camera;
        private Transform _worldBone;

        public string ModuleId { get; private set; }

        public event System.Action<string> OnClicked = (string a) => { };

        /// <summary>
        /// Navigation selection mirrors a pointer hover, on both the button and this marker.
        /// </summary>
        public override void Select()
        {
            _button.OnPointerEnter(null);
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            _button.OnPointerExit(null);
            OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            _button.EvaluateConfirm();
        }

        /// <summary>
        /// Navigation measures edges on the button, not on this marker's own rect.
        /// </summary>
        public override Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            return _button.GetPointOnRectEdge(rect, dir);
        }

        public void Initialize(string moduleId, Camera camera, Transform worldBone)
        {
            ModuleId = moduleId;
            _camera = camera;
            _worldBone = worldBone;

            _caption.text = FormatHelper.ColorFirstLetter(Localization.Get("ui.magnum.module." + moduleId + ".name"), Colors.White);
            Localization.ActualizeFontAndSize(_caption, TextContext.None);

            _button.RefreshNormalBackground(_normalBgSprite);

            // Snaps once right away, so the marker is in place before the first LateUpdate.
            SnapToWorldBone();
        }

        /// <summary>
        /// Switches only the normal-state background sprite, to the "has upgrades" sprite or back
        /// to the plain one.
        /// </summary>
        public void ConfigureUpgradesNotification(bool hasUpgrades)
        {
            _button.RefreshNormalBackground(hasUpgrades ? _hasUpgradesBgSprite : _normalBgSprite);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Drawing last puts the hovered marker and its caption over neighbouring markers.
            transform.SetAsLastSibling();
            _captionBlock.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _captionBlock.gameObject.SetActive(false);
        }

        private void Awake()
        {
            _button.OnClick += ButtonOnClick;
        }

        /// <summary>
        /// LateUpdate runs after all Update calls in a frame, so the bone's position for this frame
        /// has already been set when the marker follows it.
        /// </summary>
        private void LateUpdate()
        {
            SnapToWorldBone();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Hides the caption so it is not visible again when the object is re-enabled.
            OnPointerExit(null);
        }

        private void SnapToWorldBone()
        {
            var rect = transform as RectTransform;
            var guiPoint = RectTransformUtility.WorldToScreenPoint(_camera, _worldBone.position);
            var viewport = _camera.ScreenToViewportPoint(guiPoint);
            // Passing a null camera converts the screen point as for a screen-space overlay canvas
            // rooted at UI.ScreenRoot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UI.ScreenRoot, guiPoint, null, out var localPoint);
            rect.localPosition = localPoint;

            // Puts the caption on the side of the button facing the nearer screen edge. For
            // example, a caption of 200x40 and a button of 60x60 in the lower-left half give x =
            // -100 + 30 = -70 and y = -20 - 30 = -50. The caption's right edge then lines up with
            // the button's right edge, and its top touches the button's bottom.
            var outX = viewport.x <= 0.5f ? -1 : 1;
            var outY = viewport.y <= 0.5f ? -1 : 1;
            var btnBgSize = _button.background.rectTransform.sizeDelta;
            _captionBlock.localPosition = new Vector3(
                outX * _captionBlock.sizeDelta.x / 2f + -outX * btnBgSize.x / 2f,
                outY * _captionBlock.sizeDelta.y / 2f + outY * btnBgSize.y / 2f, 0);
        }

        private void ButtonOnClick(CommonButton obj, int clickCount)
        {
            OnClicked.Invoke(ModuleId);
        }
    }
}
