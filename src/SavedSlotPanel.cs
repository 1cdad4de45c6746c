/*
 * One save-slot entry in a load menu, shown either as an existing save or as an empty slot.
 * SetSlotId must be called first: ConfigureForExistingSave uses the stored id for the label and
 * the thumbnail, and the click handlers report it through OnStartGame and OnRemoveSlot.
 * ConfigureForExistingSave and ConfigureForEmptySlot switch which buttons are active and set
 * _isEmpty. Select, Diselect, EvaluateConfirm and GetPointOnRectEdge then use that flag to route
 * navigation to either the new-slot button or the border and load button. The panel owns the
 * thumbnail sprite it loads and destroys it, with its texture, on disable, on destroy and before
 * loading another.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SavedSlotPanel : Navigable
    {
        [SerializeField] private CommonButton _deleteButton;
        [SerializeField] private CommonButton _loadSlotButton;
        [SerializeField] private CommonButton _newSlotButton;
        [SerializeField] private Image _yellowBorder;
        [SerializeField] private TextMeshProUGUI _slotId;
        [SerializeField] private TextMeshProUGUI _playedTime;
        [SerializeField] private TextMeshProUGUI _date;
        [SerializeField] private Image _screenshot;
        [SerializeField] private Sprite _noThumbnailSprite;

        private int _gameSlotId;
        private bool _isEmpty;
        /// <summary>
        /// Only ever holds a sprite from LoadThumbnailScreenshot, never _noThumbnailSprite, so
        /// ReleaseThumbnail destroys only what this panel loaded.
        /// </summary>
        private Sprite _loadedSprite;
        /// <summary>
        /// Start with empty handlers so they can be raised without a null check; the bool is true
        /// for a new game and false for loading.
        /// </summary>
        public event Action<int, bool> OnStartGame = (a, b) => { };
        public event Action<int> OnRemoveSlot = (a) => { };


        public override void Select()
        {
            // For an empty slot the highlight goes to the new-slot button and the yellow border
            // stays off.
            if (_isEmpty)
            {
                _newSlotButton.Select();
                return;
            }

            _yellowBorder.gameObject.SetActive(true);
        }

        public override void Diselect()
        {
            if (_isEmpty)
            {
                _newSlotButton.Diselect();
                return;
            }
            
            _yellowBorder.gameObject.SetActive(false);
        }

        public override void EvaluateConfirm()
        {
            if (_isEmpty)
            {
                _newSlotButton.EvaluateConfirm();
                return;
            }

            _loadSlotButton.EvaluateConfirm();
        }
        
        public void ConfigureForExistingSave(SavedGameMetadata metadata, ELoadResult slotError)
        {
            _isEmpty = false;
            _newSlotButton.gameObject.SetActive(false);
            _deleteButton.gameObject.SetActive(true);
            _loadSlotButton.gameObject.SetActive(true);
            _date.text = GenerateDateTime(metadata.LastSaved);
            _playedTime.text = GeneratePlayedTime(metadata.Played);
            Localization.ActualizeFontAndSize(_date, TextContext.None);
            Localization.ActualizeFontAndSize(_playedTime, TextContext.None);

            // Any result other than Success replaces the slot label with an error text in light
            // red.
            if (slotError == ELoadResult.Success)
            {
                SetSlotName(_gameSlotId);
            }
            else
            {
                SetErrorName(slotError);
            }

            // Frees the previous thumbnail before the new one is loaded, so reconfiguring a panel
            // does not keep the old texture alive.
            ReleaseThumbnail();

            _loadedSprite = ScreenshotMaker.LoadThumbnailScreenshot(_gameSlotId);
            // Falls back to the placeholder when loading returns null.
            _screenshot.sprite = (_loadedSprite != null ? _loadedSprite : _noThumbnailSprite);
        }

        public void SetSlotName(int slotId)
        {
            // The localized label gets the slot number and is upper-cased with the invariant
            // culture. Its first letter is then colored white, while the rest takes the green set
            // below.
            string text = FormatHelper.ColorFirstLetter(
                FormatHelper.SafeFormat(Localization.Get("ui.label.savedslot"), slotId)
                    .ToUpperInvariant(), Colors.White
            );

            _slotId.color = Colors.Green;
            _slotId.text = text;
            Localization.ActualizeFontAndSize(_slotId, TextContext.None);
        }

        public void SetErrorName(ELoadResult error)
        {
            // Only an invalid version has its own message; every other error gets the generic one.
            if (error == ELoadResult.InvalidVersion)
            {
                _slotId.text = Localization.Get("ui.label.invalid_version").ToUpper();
            }
            else
            {
                _slotId.text = Localization.Get("ui.label.unexpected_error").ToUpper();
            }

            Localization.ActualizeFontAndSize(_slotId, TextContext.None);
            _slotId.color = Colors.LightRed;
        }

        public void SetSlotId(int slotId)
        {
            _gameSlotId = slotId;
        }

        /// <summary>
        /// Toggles buttons and clears the labels of an earlier configuration; the thumbnail is
        /// released when the panel goes back to the pool.
        /// </summary>
        public void ConfigureForEmptySlot()
        {
            _isEmpty = true;
            _slotId.text = _playedTime.text = _date.text = string.Empty;
            _newSlotButton.gameObject.SetActive(true);
            _deleteButton.gameObject.SetActive(false);
            _loadSlotButton.gameObject.SetActive(false);
        }

        private void Awake()
        {
            if (_deleteButton != null)
            {
                // Subscribed once in Awake and removed in OnDestroy; buttons left unassigned are
                // skipped.
                _deleteButton.OnClick += DeleteButtonClicked;
            }

            if (_loadSlotButton != null)
            {
                _loadSlotButton.OnClick += LoadSlotButtonClicked;
            }

            if (_newSlotButton != null)
            {
                _newSlotButton.OnClick += NewSlotButtonClicked;
            }
        }

        private void OnDestroy()
        {
            if (_deleteButton != null)
            {
                _deleteButton.OnClick -= DeleteButtonClicked;
            }

            if (_loadSlotButton != null)
            {
                _loadSlotButton.OnClick -= LoadSlotButtonClicked;
            }

            if (_newSlotButton != null)
            {
                _newSlotButton.OnClick -= NewSlotButtonClicked;
            }

            ReleaseThumbnail();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // A disabled panel holds no texture; the next ConfigureForExistingSave loads the
            // thumbnail again.
            ReleaseThumbnail();
        }

        public override Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            // Navigation measures from the visible button, not from the rect passed in.
            if (!_isEmpty)
            {
                return base.GetPointOnRectEdge(_loadSlotButton.transform as RectTransform, dir);
            }

            return base.GetPointOnRectEdge(_newSlotButton.transform as RectTransform, dir);
        }

        private void ReleaseThumbnail()
        {
            if (_loadedSprite != null)
            {
                // The texture is destroyed along with the sprite, since destroying a sprite alone
                // does not free its texture.
                Destroy(_loadedSprite.texture);
                Destroy(_loadedSprite);
                _loadedSprite = null;
            }

            // Also clears the image, so a destroyed sprite is never left assigned.
            _screenshot.sprite = null;
        }

        private string GenerateDateTime(DateTime lastSaved)
        {
            // Uses the date format from game settings with the invariant culture, so the output
            // does not depend on the system locale.
            return lastSaved.ToString(SingletonMonoBehaviour<GameSettings>.Instance.DateFormat, CultureInfo.InvariantCulture);
        }

        private string GeneratePlayedTime(TimeSpan played)
        {
            return FormatHelper.ToLocalizedDaysAndHours(played);
        }

        private void LoadSlotButtonClicked(CommonButton obj, int clickCount)
        {
            OnStartGame(_gameSlotId, false);
        }

        private void NewSlotButtonClicked(CommonButton obj, int clickCount)
        {
            OnStartGame(_gameSlotId, true);
        }

        private void DeleteButtonClicked(CommonButton obj, int clickCount)
        {
            OnRemoveSlot(_gameSlotId);
        }
    }
}
