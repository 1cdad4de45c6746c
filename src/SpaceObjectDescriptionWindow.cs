/*
 * Shows a space object's portrait, name, summary and full description in a scrolling window.
 * Configure uses TravelMetadata to choose between the normal and the Bramfatura variant of every
 * key. It then fills the caption and summary, stores the description key and activates the window.
 * The description itself is loaded in OnEnable from that stored key, so it appears once activation
 * enables the window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class SpaceObjectDescriptionWindow : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _windowCaption;
        [SerializeField] private PortraitView _portraitView;
        [SerializeField] private TextMeshProUGUI _summary;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private ContentSizeFitter _contentSizeFitter;
        [SerializeField] private CommonButton _closeButton;
        [Inject] private readonly TravelMetadata _travelMetadata;
        
        

        private string _descTag;

        public void Configure(SpaceObjectRecord record)
        {
            // For an id such as alpha, the portrait tag is spaceobject_alpha_bramfatura inside
            // Bramfatura and spaceobject_alpha elsewhere. The text keys below follow the same
            // split, e.g. spaceobject.alpha.bramfatura.name versus spaceobject.alpha.name.
            var portraitTag = _travelMetadata.IsInBramfatura ? "spaceobject_" + record.Id+"_bramfatura" : "spaceobject_" + record.Id;
            
            var portraitDescriptor = Data.Portraits.GetRecord(portraitTag).ContentDescriptor as PortraitDescriptor;

            // The portrait view is switched off while its portrait is replaced and switched back
            // on afterwards.
            _portraitView.gameObject.SetActive(false);
            _portraitView.SetPortrait(portraitDescriptor);
            _portraitView.gameObject.SetActive(true);

            var tag = _travelMetadata.IsInBramfatura ? $"spaceobject.{record.Id}.bramfatura.name" : $"spaceobject.{record.Id}.name";
            var summaryDescTag = _travelMetadata.IsInBramfatura ? $"spaceobject.{record.Id}.bramfatura.shortdesc" : $"spaceobject.{record.Id}.shortdesc";
            var descTag = _travelMetadata.IsInBramfatura ? $"spaceobject.{record.Id}.bramfatura.desc" : $"spaceobject.{record.Id}.desc";
            _windowCaption.text = Localization.Get(tag).ColorFirstLetter(Colors.White);
            _summary.text = Localization.Get(summaryDescTag);
            // Only the key is kept here, because the description text is read in OnEnable.
            _descTag = descTag;
            Localization.ActualizeFontAndSize(_windowCaption, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_summary, TextContext.LongText);
            gameObject.SetActive(true);
        }

        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
        }

        private void OnEnable()
        {
            _scrollRect.normalizedPosition = Vector2.up;
            _description.text = Localization.Get(_descTag).ConvertBrToNewLine();
            // Forcing a vertical layout pass resizes the content to fit the new description
            // straight away.
            _contentSizeFitter.SetLayoutVertical();
        }

        private void OnDisable()
        {
            gameObject.SetActive(false);
            // The portrait view is hidden on close, so Configure has to turn it back on each time.
            _portraitView.gameObject.SetActive(false);
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Hide<SpaceObjectDescriptionWindow>();
        }
    }
}
