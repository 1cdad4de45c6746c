/*
 * Drives one clickable space-object entry on the starmap. Initialize fills in the name, mission
 * count, icon, caption indent and colour scheme, and an unavailable object gets a red,
 * non-interactive panel with no icon. A button click, including one triggered through Select,
 * switches to the light-green selected look, raises OnSelected, then disables the button until
 * Unselect brings back the green look. Availability comes from the live SpaceObject when one is
 * given and from the record otherwise. All sprite and colour choices for each state are passed to
 * the visual wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    // contains input handlers
    public class StarmapSpaceObjectPanel : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _captionBlock;
        [SerializeField]
        private Image _planetIcon;
        [SerializeField]
        private CommonButton _button;
        [SerializeField]
        private TMPro.TextMeshProUGUI _spaceObjectName;
        [SerializeField]
        private TMPro.TextMeshProUGUI _count;
        [SerializeField]
        private StarmapSpaceObjectPanelVisualWrapper _visualWrapper;
        [SerializeField]
        private Sprite _planetSprite;
        [SerializeField]
        private Sprite _sateliteSprite;
        [SerializeField]
        private Sprite _selectedPlanetSprite;
        [SerializeField]
        private Sprite _selectedSateliteSprite;
        [SerializeField]
        private UiFrameAnimator _tutorialBlink;

        private SpaceObject _spaceObject;
        private SpaceObjectRecord _record;
        private bool _hasSubscribed;

        /// <summary>
        /// Reads from the record set by Initialize, so using it before Initialize throws a
        /// NullReferenceException.
        /// </summary>
        public string SpaceObjectId => _record.Id;
        public UiFrameAnimator TutorialBlink => _tutorialBlink;
        public Navigable Navigable => _button;

        /// <summary>
        /// The empty default handler lets the event be raised even when nothing has subscribed.
        /// </summary>
        public event Action<StarmapSpaceObjectPanel> OnSelected = a => {};

        /// <summary>
        /// parentRecord is read only for non-planet objects, to choose how far the caption is
        /// indented.
        /// </summary>
        public void Initialize(SpaceObject spaceObject, SpaceObjectRecord record, int missionsCount, bool hasSubscribed, bool isInBramfatura, SpaceObjectRecord parentRecord = null)
        {
            _record = record;
            _spaceObject = spaceObject;
            _hasSubscribed = hasSubscribed;
            // Unlike StarmapActiveObjectHint, this does not check HasKey before looking up the
            // name.
            _spaceObjectName.text = Localization.Get(isInBramfatura ? $"spaceobject.{record.Id}.bramfatura.name" : $"spaceobject.{record.Id}.name");
            _tutorialBlink.gameObject.SetActive(false);

            Localization.ActualizeFontAndSize(_spaceObjectName, TextContext.None);

            // This early return leaves the icon sprite and caption position as they were.
            if (!IsAvailable())
            {
                _button.SetInteractable(false);
                _planetIcon.enabled = false;
                _count.text = string.Empty;
                _visualWrapper.MakeRed();
                return;
            }

            _button.SetInteractable(true);
            _planetIcon.enabled = true;
            // The count is shown only when it is positive and the panel is not in bramfatura mode.
            // For example, 3 missions show "3", and 0 missions show nothing.
            _count.text = missionsCount > 0 && !isInBramfatura ? missionsCount.ToString() : string.Empty;
            _visualWrapper.MakeGreen(record.SpaceObjectType == SpaceObjectType.Satelite, hasSubscribed);

            if (record.SpaceObjectType == SpaceObjectType.Planet)
            {
                _planetIcon.sprite = _planetSprite;
                _captionBlock.anchoredPosition = new Vector2(0f, 0f);
            }
            else
            {
                // A satellite whose parent is a planet, or which has no parent, is indented 11.
                // Under a parent of any other type it is indented 22.
                var marginX = parentRecord == null || parentRecord.SpaceObjectType == SpaceObjectType.Planet ? 11 : 22;
                _planetIcon.sprite = _sateliteSprite;
                _captionBlock.anchoredPosition = new Vector2(marginX, 0f);
            }

            // Resizes the Image to the pixel size of the sprite just assigned.
            _planetIcon.SetNativeSize();
        }

        /// <summary>
        /// Only the look, interactivity and icon are restored here. The caption position and count
        /// text stay as Initialize left them, and unavailable panels are left untouched.
        /// </summary>
        public void Unselect()
        {
            if (!IsAvailable())
            {
                return;
            }

            _button.SetInteractable(true);
            _planetIcon.enabled = true;
            _visualWrapper.MakeGreen(_record.SpaceObjectType == SpaceObjectType.Satelite, _hasSubscribed);

            if (_record.SpaceObjectType == SpaceObjectType.Planet)
            {
                _planetIcon.sprite = _planetSprite;
            }
            else
            {
                _planetIcon.sprite = _sateliteSprite;
            }

            _planetIcon.SetNativeSize();
        }

        public void Select()
        {
            // Selection goes through the button, not through a direct call to
            // SelectLocationToTravel.
            _button.EvaluateClick();
        }

        private void Awake()
        {
            // Button clicks reach SelectLocationToTravel through this subscription.
            _button.OnClick += SelectLocationToTravel;
        }

        private void SelectLocationToTravel(CommonButton obj, int clickCount)
        {
            _visualWrapper.MakeLightGreen(_hasSubscribed);

            if (_record.SpaceObjectType == SpaceObjectType.Planet)
            {
                _planetIcon.sprite = _selectedPlanetSprite;
            }
            else
            {
                _planetIcon.sprite = _selectedSateliteSprite;
            }

            _planetIcon.SetNativeSize();
            // Listeners are notified before the button is made non-interactive and the tutorial
            // blink is hidden.
            OnSelected(this);
            // The selected panel cannot be clicked again until Unselect re-enables it.
            // MakeLightGreen set the disabled sprite to the light-green pressed sprite, so that is
            // what the disabled button shows.
            _button.SetInteractable(false);
            _tutorialBlink.gameObject.SetActive(false);
        }

        private bool IsAvailable()
        {
            // When a live object is present, its flag overrides the record's.
            return _spaceObject == null ? _record.Available : _spaceObject.Available;
        }
    }
}
