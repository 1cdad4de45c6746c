/*
 * Base for Magnum project list windows. Configure stores the project type, scrolls to the top and
 * sets a localized, capitalized subheader for that type. Derived classes use ConfigureCaption for
 * the caption and the injected services for their own content.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public abstract class MagnumBaseProjectsListWindow : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI _caption;
        [SerializeField] protected TextMeshProUGUI _header;
        [SerializeField] protected RectTransform _panelsRoot;
        [SerializeField] protected ScrollRect _scrollRect;

        [Inject] protected readonly MagnumProjects _magnumProjects;
        [Inject] protected readonly SpaceTime _spaceTime;
        [Inject] protected readonly Mercenaries _mercenaries;
        [Inject] protected readonly MagnumCargo _magnumCargo;

        protected MagnumProjectType _projectType;

        /// <summary>
        /// Overrides that rely on _projectType, the scroll reset or the subheader depend on this
        /// base version running.
        /// </summary>
        public virtual void Configure(MagnumProjectType projectType, int maxProjects)
        {
            _projectType = projectType;
            _scrollRect.normalizedPosition = Vector2.up;
            InitSubHeader(projectType);
        }

        /// <summary>
        /// Colours the first letter white and applies the caption font settings; derived windows
        /// supply the already localized text.
        /// </summary>
        protected void ConfigureCaption(string content)
        {
            _caption.text = FormatHelper.ColorFirstLetter(content, Colors.White);
            Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);
        }

        private void InitSubHeader(MagnumProjectType projectType)
        {
            switch (projectType)
            {
                case MagnumProjectType.Weapons:
                    _header.text = Localization.Get("ui.label.weapons");
                    break;
                case MagnumProjectType.Armors:
                    _header.text = Localization.Get("ui.itemproduction.armors");
                    break;
                case MagnumProjectType.Mercenary:
                    _header.text = Localization.Get("ui.label.operators");
                    break;
                case MagnumProjectType.MercenaryClass:
                    _header.text = Localization.Get("ui.label.merc_classes");
                    break;
            }
            _header.text = _header.text.FirstLetterToUpperCase();
            Localization.ActualizeFontAndSize(_header, TextContext.None);
        }
    }
}
