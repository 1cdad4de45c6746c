/*
 * Shows a narrative dialog with a portrait, a caption and a revealed body text, and queues further
 * requests while it is on screen. Configure either enqueues a request or applies it. OnEnable then
 * starts revealing the stored message. The OK button first completes a reveal in progress. After
 * that it plays the next queued dialog in place, running the current close action first, or hides
 * the screen and runs the close action. OnDisable clears the queue.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None)]
    public class NarrativeTextScreen : MonoBehaviour
    {
        [SerializeField] private CommonButton _okButton;
        [SerializeField] private PortraitView _portrait;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private TextBlob _body;
        [SerializeField] private ScrollRect _scrollRect;

        private Action _onCloseAction;
        private bool _deferredHeightUpdate;
        private string _message;

        private Queue<QueuedDialog> _queue = new Queue<QueuedDialog>();

        private void Awake()
        {
            _okButton.OnClick += OkButtonOnClick;
        }

        /// <summary>
        /// When the screen is already showing and allowQueue is true, the request is queued
        /// untouched. Otherwise the content is applied, but the message is only displayed by the
        /// next OnEnable. A null portrait keeps the previous one.
        /// </summary>
        public void Configure(PortraitDescriptor portrait, string captionTag, string message, Action onCloseAction = null, bool allowQueue = true)
        {
            if (UI.IsShowing<NarrativeTextScreen>() && allowQueue)
            {
                _queue.Enqueue(new QueuedDialog { Portrait = portrait, CaptionTag = captionTag, Message = message, CloseAction = onCloseAction });
                return;
            }
            _onCloseAction = onCloseAction;
            if (portrait != null)
            {
                _portrait.SetPortrait(portrait);
            }
            _caption.text = FormatHelper.ColorFirstLetter(Localization.Get(captionTag), Colors.White).ToUpper();
            Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);
            _message = message;
        }

        private void OnEnable()
        {
            _body.Show(_message, true);
            _body.AdjustForHotkeys();
            UI.Navigation.Select(_okButton);
            // Layout is rebuilt in the next LateUpdate rather than here.
            _deferredHeightUpdate = true;
        }
        private void OnDisable()
        {
            _queue.Clear();
        }

        private void LateUpdate()
        {
            if (_deferredHeightUpdate)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.content.transform as RectTransform);
                _deferredHeightUpdate = false;
            }
        }

        private void OkButtonOnClick(CommonButton obj, int clickCount)
        {
            if (_body.ShowInProgress)
            {
                _body.ForceShow();
            }
            else
            {
                UI.Drag.Pause(0.1f);
                if (_queue.Count > 0)
                {
                    _onCloseAction?.Invoke();
                    _onCloseAction = null;
                    var dialog = _queue.Dequeue();
                    // allowQueue is false because the screen is still showing, which would
                    // otherwise re-queue this dialog. OnEnable is called directly because the
                    // screen never gets disabled in between.
                    Configure(dialog.Portrait, dialog.CaptionTag, dialog.Message, dialog.CloseAction, false);
                    OnEnable();
                }
                else
                {
                    // Hides before invoking the callback, so the close action runs with the screen
                    // already hidden and the queue cleared.
                    UI.Hide<NarrativeTextScreen>();
                    _onCloseAction?.Invoke();
                    _onCloseAction = null;
                }

            }
        }

        private struct QueuedDialog
        {
            public PortraitDescriptor Portrait;
            public string CaptionTag;
            public string Message;
            public Action CloseAction;
        }
    }
}
