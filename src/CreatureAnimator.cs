/*
 * Advances a set of creature animations each frame, at a speed chosen in the game settings. Play
 * registers an animation the first time it is given one and starts it unless it is still running.
 * Entries stay registered after they finish; every reader skips them by checking
 * AnimationInProgress. Update scales the frame delta by the settings' speed multiplier and passes
 * it to Process on each running animation. The settings singleton is fetched in Awake, so Update
 * relies on Awake having run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class CreatureAnimator : MonoBehaviour
    {
        /// <summary>
        /// Holds every animation ever passed to Play. Finished entries are kept here rather than
        /// removed.
        /// </summary>
        private List<CreatureAnimation> _currentAnimations = new List<CreatureAnimation>();

        private GameSettings _gameSettings;

        public bool IsAnimationInProgress()
        {
            foreach (CreatureAnimation currentAnimation in _currentAnimations)
            {
                if (currentAnimation.AnimationInProgress)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsPlaying(CreatureAnimation animation)
        {
            // True only for a registered animation that is still running. An unregistered
            // animation returns false even if it reports progress.
            return _currentAnimations.IndexOf(animation) != -1 && animation.AnimationInProgress;
        }

        public void Play(CreatureAnimation animation)
        {
            // A registered animation that has finished is replayed without being added again, so
            // each instance appears in the list once.
            if (_currentAnimations.IndexOf(animation) != -1)
            {
                if (animation.AnimationInProgress)
                {
                    Debug.LogWarning($"Animation {animation.GetType()} is already played.");
                    return;
                }
            }
            else
            {
                _currentAnimations.Add(animation);
            }

            animation.Play();
        }

        public override string ToString()
        {
            string text = "CreatureAnimator: " + Environment.NewLine;
            foreach (CreatureAnimation currentAnimation in _currentAnimations)
            {
                if (currentAnimation.AnimationInProgress)
                {
                    text += $"Animation {currentAnimation.GetType().Name} in progress, timescale {currentAnimation.TimeScale}.{Environment.NewLine}";
                }
            }

            return text;
        }

        private void Awake()
        {
            _gameSettings = SingletonMonoBehaviour<GameSettings>.Instance;
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            // Speeds other than X2, X4 and X8 fall through and keep the real frame delta. For
            // example, 0.016 s at X4 becomes 0.064 s.
            switch (_gameSettings.CreatureAnimationSpeed)
            {
                case CreatureAnimationSpeed.X2:
                    deltaTime *= 2f;
                    break;
                case CreatureAnimationSpeed.X4:
                    deltaTime *= 4f;
                    break;
                case CreatureAnimationSpeed.X8:
                    deltaTime *= 8f;
                    break;
            }

            foreach (CreatureAnimation currentAnimation in _currentAnimations)
            {
                if (currentAnimation.AnimationInProgress)
                {
                    currentAnimation.Process(deltaTime);
                }
            }
        }
    }
}
