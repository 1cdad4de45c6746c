// Stands in for TextMesh Pro's TMP_Dropdown: the shared dropdown with option images and a TMP caption.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : DropdownField<TMP_Dropdown.OptionData>
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private Image _captionImage;

        public TMP_Text captionText
        {
            get => _captionText;
            set => _captionText = value;
        }

        public Image captionImage
        {
            get => _captionImage;
            set => _captionImage = value;
        }

        protected override void ShowCaption(OptionData option)
        {
            if (_captionText != null)
            {
                _captionText.text = option?.text ?? string.Empty;
            }
            if (_captionImage != null)
            {
                // Unlike TextMesh Pro, which also disables the caption image when its sprite is
                // null, this stub leaves the image enabled.
                _captionImage.sprite = option?.image;
            }
        }

        protected override string GetText(OptionData option)
        {
            return option.text;
        }
    }
}
