/*
 * Runs a scenario as an ordered chain of checkpoint coroutines found by reflection. Awake caches
 * each instance method that has a CheckpointAttribute and returns IEnumerator, keyed by checkpoint
 * number. Run starts ProcessScenario, which calls the method for the current _checkpoint, steps it
 * to the end and then usually moves on to the next number. The chain ends when no method exists
 * for the current number, when invoking a method throws, or when Stop clears _continueProcessing.
 * _checkpoint, marked [Save], is the only progress state, and ProcessScenario starts from whatever
 * value it holds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN
{
    public abstract class BaseScenario : MonoBehaviour, IWrapTypeOnSave
    {
        #region dependencies

        #endregion
        /// <summary>
        /// Becomes false on Stop, and also when the chain runs out of checkpoints or a checkpoint
        /// method fails to invoke.
        /// </summary>
        public bool IsRunning => _continueProcessing;

        /// <summary>
        /// Keeps the coroutine handle so Stop can cancel it. Calling Run again replaces the handle
        /// without stopping the coroutine already running.
        /// </summary>
        public void Run()
        {
            _processScenarioCoroutine = StartCoroutine(ProcessScenario());
        }

        /// <summary>
        /// StopCoroutine ends only the outer loop. The body coroutine started inside
        /// ProcessScenario has no stored handle; it halts at its next step because
        /// InvokeMethodCoroutine checks _continueProcessing.
        /// </summary>
        public void Stop()
        {
            if (_processScenarioCoroutine != null)
            {
                StopCoroutine(_processScenarioCoroutine);
            }

            _continueProcessing = false;
        }
        
        [Save]
        private int _checkpoint = 0;
        private Dictionary<int, MethodInfo> _checkpointMethods;
        private Dictionary<int, CheckpointAttribute> _checkpointAttributes;
        
        private bool _continueProcessing = false;
        private Coroutine _processScenarioCoroutine;
        
        private void Awake()
        {
            CacheMethods();
        }

        private void CacheMethods()
        {
            // Only methods whose return type is exactly IEnumerator qualify. Private checkpoint
            // methods are found because GetType() is the concrete scenario type that declares
            // them.
            var methods = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.GetCustomAttribute<CheckpointAttribute>() != null && m.ReturnType == typeof(IEnumerator));

            // If two methods share a checkpoint number, ToDictionary throws ArgumentException, so
            // numbers must be unique within a scenario.
            _checkpointMethods = methods.ToDictionary(
                m => m.GetCustomAttribute<CheckpointAttribute>().Checkpoint,
                m => m
            );
            
            _checkpointAttributes = methods.ToDictionary(
                m => m.GetCustomAttribute<CheckpointAttribute>().Checkpoint,
                m => m.GetCustomAttribute<CheckpointAttribute>()
            );
        }

        /// <summary>
        /// An override can do setup first and then return base.ProcessScenario(); the enumerator it
        /// returns is the one Run drives.
        /// </summary>
        protected virtual IEnumerator ProcessScenario()
        {
            _continueProcessing = true;
            while (_continueProcessing)
            {
                // A gap in the numbering ends the scenario. With checkpoints 0, 1 and 3, reaching
                // 2 stops the chain, so 3 never runs.
                if (!_checkpointMethods.TryGetValue(_checkpoint, out var method))
                {
                    _continueProcessing = false; // Exit loop if no method is found for the checkpoint
                    yield break;
                }

                IEnumerator result = null;
                bool shouldIncrement = true;

                try
                {
                    // For an iterator method, Invoke only builds the enumerator. Exceptions thrown
                    // inside the body appear later, during MoveNext, and this catch does not
                    // handle them.
                    result = (IEnumerator)method.Invoke(this, null);
                    CheckpointAttribute checkpoint = _checkpointAttributes[_checkpoint];
                    // When ManualIncrement is true, _checkpoint is not advanced after the body
                    // finishes. The body must call IncrementCheckpoint or EndScenario itself, or
                    // the loop runs the same method again.
                    shouldIncrement = !checkpoint.ManualIncrement;
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogError($"Error invoking method for checkpoint {_checkpoint}: {ex.InnerException}");
                    shouldIncrement = false;
                    _continueProcessing = false;
                }

                // After a failed invoke, result is null and _continueProcessing is false, so the
                // loop exits without yielding.
                if (result != null)
                {
                    yield return StartCoroutine(InvokeMethodCoroutine(result));
                    if (shouldIncrement)
                    {
                        IncrementCheckpoint();
                    }
                }
            }
        }
        
        protected void IncrementCheckpoint()
        {
            _checkpoint++;
        }

        /// <summary>
        /// Steps the body by hand instead of yielding it whole, so clearing _continueProcessing
        /// cuts it off between steps. Each value the body yields is passed on to Unity unchanged.
        /// </summary>
        private IEnumerator InvokeMethodCoroutine(IEnumerator methodEnumerator)
        {
            while (_continueProcessing && methodEnumerator.MoveNext())
            {
                yield return methodEnumerator.Current;
            }
        }

        /// <summary>
        /// Waits while the escape screen is open, then shows the narrative screen and waits until
        /// it closes. Callers therefore resume only after the player dismisses the dialog.
        /// </summary>
        protected IEnumerator ProcessShowTerminal(PortraitDescriptor portrait, string captionTag, string message)
        {
            while (UI.IsShowing<EscScreen>())
            {
                yield return null;
            }

            UI.Chain<NarrativeTextScreen>()
                .Invoke(v => v.Configure(portrait, captionTag, message))
                .Show();

            while (UI.IsShowing<NarrativeTextScreen>())
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Example: with checkpoints 0 and 1, _checkpoint becomes 2, which has no method, so the
        /// loop stops at its next lookup. The body that is currently running still finishes first.
        /// Max needs at least one cached checkpoint.
        /// </summary>
        protected void EndScenario()
        {
            // Setting checkpoint past the max checkpoint number ends the scenario
            int maxCheckpoint = _checkpointMethods.Keys.Max();
            SetCheckpoint(maxCheckpoint + 1, forceSet: true);
        }

        /// <summary>
        /// A number without a method is rejected with a warning unless forceSet is true.
        /// </summary>
        private void SetCheckpoint(int checkpoint, bool forceSet = false)
        {
            if (_checkpointMethods.ContainsKey(checkpoint) || forceSet)
            {
                _checkpoint = checkpoint;
            }
            else
            {
                Debug.LogWarning($"Attempted to set an invalid checkpoint: {checkpoint}");
            }
        }
    }
}
