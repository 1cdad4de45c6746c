/*
 * Fills one credits entry with a portrait, a localized name, role and link text, and a button that
 * opens the given URL. Initialize keeps the portrait descriptor so OnEnable can reapply it each
 * time the panel is shown again.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class CreditsPanel : MonoBehaviour
    {
        [SerializeField] private PortraitView _portraitView;
        [SerializeField] private TextMeshProUGUI _employeeName;
        [SerializeField] private TextMeshProUGUI _employeeRole;
        [SerializeField] private TextMeshProUGUI _link;
        [SerializeField] private CommonButton _linkButton;
        
        private string _url;
        private PortraitDescriptor _portraitDescriptor;

        public void Initialize(
            string nameTag,
            string roleTag,
            string urlTag,
            string url,
            PortraitDescriptor portraitDescriptor
        ) {
            _url = url;
            _portraitDescriptor = portraitDescriptor;
            _portraitView.SetPortrait(portraitDescriptor);
            _employeeName.text = FormatHelper.FormatCreditsName(Localization.Get(nameTag), Colors.White, true);
            // The role text is localized and then uppercased; the name is formatted in white.
            _employeeRole.text = Localization.Get(roleTag).ToUpper();
            _link.text = Localization.Get(urlTag);

            Localization.ActualizeFontAndSize(_employeeName, TextContext.SmallNumbers);
            Localization.ActualizeFontAndSize(_employeeRole, TextContext.SmallNumbers);
            Localization.ActualizeFontAndSize(_link, TextContext.SmallNumbers);
            // The visible link text comes from urlTag, while a click opens the raw url; the button
            // is hidden when url is null or empty.
            _linkButton.gameObject.SetActive(!string.IsNullOrEmpty(url));
        }

        private void Awake()
        {
            _linkButton.OnClick += LinkButtonClicked;
        }

        private void OnEnable()
        {
            if (_portraitDescriptor != null)
            {
                _portraitView.SetPortrait(_portraitDescriptor);
            }
        }

        private void LinkButtonClicked(CommonButton button, int clickCount)
        {
            Application.OpenURL(_url);
        }
    }
}
