/*
 * Edits the item and monster table id lists of a preset rule or of a dungeon generation plan as
 * comma-separated text, plus a floor drop percentage for rules only. A Show overload stores the
 * target and fills the fields. Save writes the text back into the same list objects and hides the
 * window, while Cancel hides it without writing. Hiding runs OnDisable, which drops both targets,
 * so Save acts on whichever target the latest Show set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class DropPropertiesWindow : MonoBehaviour
    {
        [SerializeField] private Button _saveButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private InputField _itemsInputField;
        [SerializeField] private InputField _monstersInputField;
        [SerializeField] private InputField _dropOnFloorChanceInputField;
        [SerializeField] private GameObject _dropOnFloorBlock;
        /// <summary>
        /// Only one of these two is set while the window is open; Save checks the rule first and
        /// otherwise writes to the plan.
        /// </summary>
        PresetRule _presetRule;
        DungeonGenerationPlan _plan;

        public void Show(PresetRule presetRule)
        {
            _presetRule = presetRule;
            InitInputField(_itemsInputField,presetRule.ItemsTableIds);
            InitInputField(_monstersInputField,presetRule.MonstersTableIds);
            _dropOnFloorChanceInputField.text = presetRule.ItemsOnFloorPercent.ToString();
            _dropOnFloorBlock.SetActive(true);
            gameObject.SetActive(true);
        }

        public void Show(DungeonGenerationPlan plan)
        {
            _plan = plan;
            InitInputField(_itemsInputField,plan.ItemsTableIds);
            InitInputField(_monstersInputField,plan.MonstersTableIds);            
            // The floor chance field applies to rules only, so it is hidden for plans and is never
            // read on their Save path.
            _dropOnFloorBlock.SetActive(false);  
            gameObject.SetActive(true);
        }

        private void Awake()
        {
            _saveButton.onClick.AddListener(OnSaveButtonClick);
            _cancelButton.onClick.AddListener(OnCancelButtonClick);
        }

        private void OnDisable()
        {
            _plan = null;
            _presetRule = null;
        }

        private void OnSaveButtonClick()
        {
            if (_presetRule != null)
            {
                // Parsed before either list is cleared, so text that is not an integer throws here
                // and leaves the rule unchanged.
                var itemsOnFloorPercent = System.Convert.ToInt32(_dropOnFloorChanceInputField.text);
                SetContent(_itemsInputField,_presetRule.ItemsTableIds);
                SetContent(_monstersInputField,_presetRule.MonstersTableIds);                
                _presetRule.ItemsOnFloorPercent = itemsOnFloorPercent;
            }
            else
            {
                SetContent(_itemsInputField,_plan.ItemsTableIds);
                SetContent(_monstersInputField,_plan.MonstersTableIds);
            }
            gameObject.SetActive(false);
        }
        
        private void OnCancelButtonClick()
        {
            gameObject.SetActive(false);
        }

        private void InitInputField(InputField inputField,System.Collections.Generic.List<string> content)
        {
            if (content.Count > 0)
            {
                inputField.text = string.Join(',',content);
            }
            else
            {
                inputField.text = string.Empty;
            }
        }

        private void SetContent(InputField inputField,System.Collections.Generic.List<string> content)
        {
            // The list is cleared and refilled in place, so the rule or plan sees the edit without
            // any reassignment. Split keeps blanks and spaces: "a, b,,c" gives "a", " b", "", "c".
            // Empty text leaves the list empty.
            content.Clear();
            var inputCustomParams = inputField.text;
            if (!string.IsNullOrEmpty(inputCustomParams))
            {
                if (inputCustomParams.Contains(',') )
                {
                    content.AddRange(inputCustomParams.Split(','));
                }
                else
                {
                    content.Add(inputCustomParams);
                }
            }
        }
    }
}
