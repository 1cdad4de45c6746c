/*
 * Builds localized notification texts for game events and shows them one at a time as popups. Each
 * Add...Notify method looks up localization templates and wraps the variable part in
 * _highlightColor. It then passes the finished string to AddNotification, which queues it and
 * activates the panel. Update takes messages off the queue: it pops one, sets the caption, resizes
 * the background and plays the animation, then times the popup on _displayTimer. When the timer is
 * not running and the queue is empty, it deactivates the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MELLAFEN
{
    public class NotificationPanel : MonoBehaviour
    {
        /// <summary>
        /// Pending messages in arrival order; Update takes one per display cycle.
        /// </summary>
        private readonly Queue<string> _queue = new Queue<string>();
        /// <summary>
        /// Seconds a popup stays up, compared against _displayTimer.Time before the timer is
        /// paused.
        /// </summary>
        private const int POPUP_DISPLAY_TIME = 4;
        private readonly Timer _displayTimer = new Timer();

        [SerializeField] private RectTransform _bg;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private Animation _anim;

        [SerializeField] private Color _highlightColor;

        public void AddUnlockDatadiskNotify(BasePickupItem datadisk)
        {
            var record = datadisk.Record<DatadiskRecord>();
            var comp = datadisk.Comp<DatadiskComponent>();
            string dataValue = string.Empty;
            string notifyTag = string.Empty;
            // Each unlock type picks the localization key prefix for the unlocked thing and the
            // template it is inserted into; e.g. ProductionItem with UnlockId "abc" looks up
            // "item.abc.name".
            switch (record.UnlockType)
            {
                case DatadiskUnlockType.Mercenary:
                    dataValue = "spec." + comp.UnlockId + ".name";
                    notifyTag = "notification.unlockmerc";
                    break;
                case DatadiskUnlockType.MercenaryClass:
                    dataValue = "class." + comp.UnlockId + ".name";
                    notifyTag = "notification.unlockmercclass";
                    break;
                case DatadiskUnlockType.ProductionItem:
                    dataValue = "item." + comp.UnlockId + ".name";
                    notifyTag = "notification.unlockitem";
                    break;
            }

            dataValue = FormatHelper.WrapInColor(Localization.Get(dataValue), _highlightColor);
            string notification = FormatHelper.SafeFormat(Localization.Get(notifyTag), dataValue);
            AddNotification(notification);
        }
        
        public void AddItemProducedNotify(string itemId, int count)
        {
            // Counts above one append the quantity after the localized name, so a count of 3 gives
            // "<name> x3"; a count of one, zero or less shows the name alone.
            string itemName = count > 1
                ? string.Format("{0} x{1}", Localization.Get("item." + itemId + ".name"), count)
                : Localization.Get("item." + itemId + ".name");
            
            itemName = FormatHelper.WrapInColor(itemName, _highlightColor);
            string notification = FormatHelper.SafeFormat(Localization.Get("notification.itemproduced"), itemName);
            AddNotification(notification);
        }
        
        public void AddProjectFinishedNotify(string projectTag)
        {
            string project = FormatHelper.WrapInColor(Localization.Get(projectTag), _highlightColor);
            string notification = FormatHelper.SafeFormat(Localization.Get("notification.projectdeveloped"), project);
            AddNotification(notification);
        }

        public void AddPerkLevelUpNotify(PerkRecord perkRecord)
        {
            // The perk id yields the grade level and the base perk name used for the name key; the
            // third output is discarded.
            ParseHelper.GetGradeByPerkId(perkRecord.Id, out int level, out string perkName, out _);
            string perk = FormatHelper.WrapInColor(Localization.Get("perk." + perkName + ".name"), _highlightColor);
            // The level number is formatted through its own template and highlighted separately,
            // then passed after the perk name to the level-up template.
            string levelVal =
                FormatHelper.WrapInColor(FormatHelper.SafeFormat(Localization.Get("notification.perklevelup.level"), level), _highlightColor);
            string notification = FormatHelper.SafeFormat(Localization.Get("notification.perklevelup"), perk, levelVal);
            AddNotification(notification);
        }
        
        public void AddNewsDepartmentMissionCreatedNotify(string beneficiary)
        {
            string color = FormatHelper.WrapInColor(Localization.Get("faction." + beneficiary + ".name"), _highlightColor);
            string notification = FormatHelper.SafeFormat(Localization.Get("notification.missionadded"), color);
            AddNotification(notification);
        }
        
        public void AddNewsDepartmentMissionCreateError()
        {
            string notification = Localization.Get("notification.missionadderror");
            // Passes preventRepeats so repeated failures don't stack identical popups.
            AddNotification(notification, true);
        }
        
        public void AddMercFinishedActivityNotify(string mercId, MercenaryState state)
        {
            string notification = string.Empty;
            string merc = FormatHelper.WrapInColor(Localization.Get("spec." + mercId + ".name"), _highlightColor);
            // Only Cloning and Healing have templates here.
            switch (state)
            {
                case MercenaryState.Cloning:
                    notification = FormatHelper.SafeFormat(Localization.Get("notification.merc_cloned"), merc);
                    break;
                case MercenaryState.Healing:
                    notification = FormatHelper.SafeFormat(Localization.Get("notification.merc_healed"), merc);
                    break;
            }

            AddNotification(notification);
        }
        
        public void AddMercenaryTrainedPerk(string mercId, PerkRecord perkRecord)
        {
            // Same perk parsing and level formatting as AddPerkLevelUpNotify, with the mercenary
            // name passed as the first format argument.
            ParseHelper.GetGradeByPerkId(perkRecord.Id, out int level, out string perkName, out _);
            string merc = FormatHelper.WrapInColor(Localization.Get("spec." + mercId + ".name"), _highlightColor);
            string perk = FormatHelper.WrapInColor(Localization.Get("perk." + perkName + ".name"), _highlightColor);
            string levelVal =
                FormatHelper.WrapInColor(FormatHelper.SafeFormat(Localization.Get("notification.perklevelup.level"), level), _highlightColor);
            string notification = FormatHelper.SafeFormat(Localization.Get("notification.merc_trained"), merc, perk, levelVal);
            AddNotification(notification);
        }

        public void AddNotification(string message, bool preventRepeats = false)
        {
            // With preventRepeats, a message is dropped if it is the caption currently animating
            // or is already waiting in the queue; without it, duplicates are queued as usual.
            if (preventRepeats)
            {
                if ((_caption.text == message && _anim.isPlaying) || _queue.Contains(message))
                {
                    return;
                }
            }

            _queue.Enqueue(message);
            // Activating the GameObject is what lets Update run and pick the message up.
            gameObject.SetActive(true);
        }

        private void Update()
        {
            // A timer that is not started means no popup is being timed: hide the panel when
            // nothing is queued, otherwise show the next message and start timing it.
            if (!_displayTimer.Started)
            {
                if (_queue.Count == 0)
                {
                    _displayTimer.Pause();
                    gameObject.SetActive(false);
                }
                else
                {
                    PopupNotification();
                    _displayTimer.Start();
                }
            }

            // Pausing here marks the end of the current popup's display time.
            if (_displayTimer.Time >= POPUP_DISPLAY_TIME)
            {
                _displayTimer.Pause();
            }
        }

        private void PopupNotification()
        {
            _caption.text = _queue.Dequeue();
            // Font and size are refreshed after the text is set and before the background is sized
            // from the caption.
            Localization.ActualizeFontAndSize(_caption, TextContext.None);
            AdjustBackgroundSize();
            _anim.Play();
        }

        private void AdjustBackgroundSize()
        {
            // Forces the caption rect to recompute now, so its width reflects the new text in this
            // frame; the background takes that width and keeps its own height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_caption.rectTransform);
            _bg.sizeDelta = new Vector2(_caption.rectTransform.sizeDelta.x, _bg.sizeDelta.y);
        }
    }
}
