/*
 * Runs the in-game developer console window. Each call to Process reads the keyboard: Enter
 * executes the typed command, Tab autocompletes, and arrow keys walk history or cycle autocomplete
 * options. Execution, autocomplete options, history and text conversion all come from the attached
 * ConsoleDaemon; this class only edits the input field and appends to the output text. The output
 * survives hiding because OnDisable saves it into a static string that OnEnable restores.
 * _currentState records whether a multi-option autocomplete list is open, which decides whether
 * arrows cycle options or walk history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None)]
    public class DevConsole : MonoBehaviour, IProcessable
    {
        /// <summary>
        /// Static, so the saved output is shared by all instances and kept while the object is
        /// disabled.
        /// </summary>
        private static string _outputHistory = String.Empty;

        /// <summary>
        /// ScrollToBottom trims the output text from the front down to this length.
        /// </summary>
        private int _maximumCharacters = 15000;

        [Tooltip("Use tab as well as arrows to cycle autocomplete options")]
        public bool tabToCycleAutocompleteOptions = true;
        [Tooltip("Key to press to attempt to autocomplete current command")]
        public KeyCode autocompleteKey = KeyCode.Tab;
        [Tooltip("Key to press in combintion with autocomplete key to move backwards")]
        public KeyCode autocompleteReverseModifier = KeyCode.LeftShift;
        [Tooltip("Autofill with the first autocomplete option if there is more than one option?")]
        public bool fillFirstAutocompleteIfMultiple = false;
        [Tooltip("Should spaces be automatically added at the end of autocompleted commands")]
        public bool addSpaceAtEndOfAutocomplete = false;

        [SerializeField] private TMP_InputField _commandInput;
        [SerializeField] private TextMeshProUGUI _consoleOutput;
        [SerializeField] private ScrollRect _consoleOutputScrollRect;
        [SerializeField] private Button _executeButton;
        [SubInject] [SerializeField] private ConsoleDaemon _consoleDaemon;
        [NonSerialized] List<string> _autocompleteList = new List<string>();

        public ConsoleDaemon Daemon => _consoleDaemon;

        private State _currentState = State.Default;
        enum State { Default, AutocompleteSelection }
        private int _autocompleteIndex = 0;
        /// <summary>
        /// Set only by a Tab fetch while tabToCycleAutocompleteOptions is on. Any other key press
        /// clears it, so the next Tab fetches options again instead of cycling.
        /// </summary>
        bool _canCycleAutocomplete = false;
       
        public void ToggleConsole()
        {
            // Hides the console when it is visible; otherwise shows it only when
            // UI.Fade.FadeEnabled is false.
            if (gameObject.activeSelf)
            {
                UI.Hide<DevConsole>();
            }
            else if(!UI.Fade.FadeEnabled)
            {
                UI.Chain<DevConsole>().Show();
            }
        }

        public void Process(out bool interruptProcessing)
        {
            //interrupting processing prevents Update() from working elsewhere
            interruptProcessing = true;
            if (Input.anyKeyDown && !Input.GetKeyDown(autocompleteKey) && !Input.GetKeyDown(autocompleteReverseModifier))
            {
                _canCycleAutocomplete = false;
            }

            //quit on escape key
            if (SingletonMonoBehaviour<InputController>.Instance.IsKeyDown("Menu", "UI"))
            {
                UI.Hide<DevConsole>();
            }
            //on Enter execute command
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                ExecuteCommand();
                _currentState = State.Default;
            }
            else
            {
                // Cycling needs a Tab press, an earlier Tab fetch with cycling allowed, a
                // non-empty list and an open selection; in every other case Tab fetches a fresh
                // list.
                bool shouldCycleAutocompleteOptions = Input.GetKeyDown(autocompleteKey) && _canCycleAutocomplete && _autocompleteList != null && _autocompleteList.Count > 0 && _currentState == State.AutocompleteSelection;
                //on tab attempt to autocomplete command
                if (Input.GetKeyDown(KeyCode.Tab) && !shouldCycleAutocompleteOptions)
                {
                    _autocompleteList = _consoleDaemon.FetchAutocompleteOptions(_commandInput.text);
                    _autocompleteIndex = 0;
                    if (tabToCycleAutocompleteOptions && !_canCycleAutocomplete && _autocompleteList != null)
                    {
                        // Starting at the last option makes the first forward cycle wrap to option
                        // 0: with 3 options the index is 2, and the next Tab gives (2+1+3)%3 = 0.
                        _autocompleteIndex = _autocompleteList.Count - 1;
                    }
                    _canCycleAutocomplete = tabToCycleAutocompleteOptions;
                    if (_autocompleteList == null || _autocompleteList.Count == 0)
                    {
                        _currentState = State.Default;
                    }
                    else if (_autocompleteList.Count == 1)
                    {
                        _commandInput.text = _autocompleteList[0] + (addSpaceAtEndOfAutocomplete ? " " : "");
                        // Moves the caret to the end of the filled text.
                        _commandInput.selectionFocusPosition = _commandInput.selectionAnchorPosition = _commandInput.text.Length;

                        _currentState = State.Default;
                    }
                    else
                    {
                        _consoleOutput.text += "Autocomplete options:";
                        foreach (string option in _autocompleteList)
                        {
                            _consoleOutput.text += Environment.NewLine + "    " + option;
                        }
                        _consoleOutput.text += Environment.NewLine;

                        if (fillFirstAutocompleteIfMultiple)
                        {
                            _commandInput.text = _autocompleteList[0] + (addSpaceAtEndOfAutocomplete ? " " : "");
                            // The caret goes right after the option itself, before any added
                            // space.
                            _commandInput.selectionFocusPosition = _commandInput.selectionAnchorPosition = _autocompleteList[0].Length;
                        }
                        _currentState = State.AutocompleteSelection;
                    }
                    ScrollToBottom();
                }
                //on up/down move through command history
                else if (Input.GetKeyDown(KeyCode.UpArrow) || (shouldCycleAutocompleteOptions && Input.GetKey(autocompleteReverseModifier)) || Input.GetKeyDown(KeyCode.DownArrow) || (shouldCycleAutocompleteOptions && !Input.GetKey(autocompleteReverseModifier)))
                {
                    string historyCommand = "";
                    // While a multi-option list is open, arrows and Tab cycle the options instead
                    // of history.
                    if (_currentState == State.AutocompleteSelection && _autocompleteList.Count > 1)
                    {
                        // Adding Count before the modulo keeps the index non-negative: going back
                        // from 0 with 3 options gives (0-1+3)%3 = 2.
                        _autocompleteIndex = (_autocompleteIndex + (Input.GetKeyDown(KeyCode.UpArrow) || (shouldCycleAutocompleteOptions && Input.GetKey(autocompleteReverseModifier)) ? -1 : 1) + _autocompleteList.Count) % _autocompleteList.Count;
                        historyCommand = _autocompleteList[_autocompleteIndex] + (addSpaceAtEndOfAutocomplete ? " " : "");
                    }
                    else
                    {
                        historyCommand = (Input.GetKeyDown(KeyCode.UpArrow) || (shouldCycleAutocompleteOptions && Input.GetKey(autocompleteReverseModifier)))
                            ? _consoleDaemon.GetHistory_Previous()
                            : _consoleDaemon.GetHistory_Next();
                    }

                    // An empty result leaves the current input untouched.
                    if (!string.IsNullOrEmpty(historyCommand))
                    {
                        _commandInput.text = historyCommand;
                        _commandInput.selectionFocusPosition = _commandInput.selectionAnchorPosition = historyCommand.Length;
                    }
                }
            }
        }        

        public void SetCommandInput(string input)
        {
            _commandInput.text = input;
        }

        public void ClearConsole()
        {
            _consoleOutput.text = "";
            ScrollToBottom();
        }

        public void PrintText(string txt)
        {
            // Text passes through the daemon before it is appended on its own line.
            string convertedString = _consoleDaemon.PrintText(txt);
            _consoleOutput.text += Environment.NewLine + convertedString;
            ScrollToBottom();
        }

        private void Start()
        {
            // The execute button runs the same path as pressing Enter.
            _executeButton.onClick.AddListener(ExecuteCommand);
        }


        private void OnEnable()
        {
            // Restores the output saved by the last OnDisable.
            _consoleOutput.text = _outputHistory;

            _commandInput.text = string.Empty;
            _consoleOutputScrollRect.verticalScrollbar.gameObject.SetActive(false);
            _consoleOutputScrollRect.horizontalScrollbar.gameObject.SetActive(false);

            ScrollToBottom();

            StartCoroutine(FocusInputField());
        }
        void OnDisable()
        {
            _outputHistory = _consoleOutput.text;
        }

        private IEnumerator FocusInputField()
        {
            yield return new WaitForEndOfFrame();
            if(EventSystem.current != null) EventSystem.current.SetSelectedGameObject(_commandInput.gameObject, null);

            _commandInput.ActivateInputField();

            _commandInput.caretPosition = 0;

            ScrollToBottom();
        }

        private void ScrollToBottom()
        {
            // Drops the oldest characters once the text is over the cap, so a 15200-character text
            // loses its first 200.
            if (_consoleOutput.text.Length > _maximumCharacters)
            {
                _consoleOutput.text = _consoleOutput.text.Remove(0, _consoleOutput.text.Length - _maximumCharacters);
            }

            // The canvas is rebuilt first so the scroll rect sees the new content size. A
            // verticalNormalizedPosition of 0 is the bottom.
            Canvas.ForceUpdateCanvases();
            _consoleOutputScrollRect.verticalNormalizedPosition = 0f;
            Canvas.ForceUpdateCanvases();
        }

        private void ExecuteCommand()
        {
            // Echoes the command with a "$ " prefix, then appends the daemon's reply and a blank
            // line.
            _consoleOutput.text += Environment.NewLine + "$ " + _commandInput.text;
            string convertedString = _consoleDaemon.ExecuteCommand(_commandInput.text);
            _consoleOutput.text += Environment.NewLine + convertedString;
            _consoleOutput.text += Environment.NewLine;

            ScrollToBottom();

            // Clears and refocuses the field so the next command can be typed right away.
            _commandInput.text = "";
            _commandInput.ActivateInputField();
        }
    }
}
