/*
 * Plays per-frame mesh animations by swapping the MeshFilter's shared mesh and posing generated
 * bone transforms to match each frame. Initialize stores the packed mesh data and builds one child
 * bone per bone id, and it must run before Play, CanPlay or CorpseFrame. Play looks up frames for
 * the current grip, falling back to bare hands, takes the framerate from the preset and resets
 * playback. Update then advances one frame at a time using scaled delta time. Walk loops until
 * EndMove, Death holds its last frame, and any other animation hands over to Idle when it ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public class Creature3dAnimatorController : MonoBehaviour
    {
        [SerializeField] private MeshRenderer _meshRenderer;
        [SerializeField] private MeshFilter _meshFilter;
        [SerializeField] private CreatureAnimator3dPreset _preset;

        /// <summary>
        /// Maps each bone id to its child transform; it is filled by CreateBoneMap and posed on
        /// every frame change by RefreshBoneTransforms.
        /// </summary>
        private Dictionary<string, Transform> _boneMap = new Dictionary<string, Transform>();
        
        private PackedActorMesh _packedActorMesh;
        private AnimationType _currentAnimationType = AnimationType.Idle;
        private MeshFrameData[] _currentAnimationFrames;
        private int _currentFrameIndex;
        private float _timeSinceLastFrame;
        private bool _isPlaying;
        private float _frameDuration;
        
        private bool _processMove;
        private bool _isInterrupted;
        /// <summary>
        /// Flipped by each EndMove, so consecutive Walk plays alternate between starting at frame 0
        /// and at the middle of the cycle.
        /// </summary>
        private bool _isLeftLeg;

        private HandsGrip _currentGrip = HandsGrip.BareHands;

        public float TimeScale { get; set; } = 1f;

        public bool IsPlaying => _isPlaying;

        public Dictionary<string, Transform> BoneMap => _boneMap;

        public event Action<AnimationType> OnAnimationStart = _ => { };

        public AnimationType CurrentAnimationType => _currentAnimationType;

        public CreatureAnimator3dPreset Preset => _preset;

        /// <summary>
        /// Multiplied into the Walk time scale, but only read when SetTimeScale runs inside Play,
        /// so it must be set before Play(Walk).
        /// </summary>
        public float MoveTimeScale { get; set; }

        public void Initialize(PackedActorMesh packedActorMesh)
        {
            _packedActorMesh = packedActorMesh;
            CreateBoneMap();
        }

        /// <summary>
        /// Jumps straight to the final Death pose without animating it. Play loads the Death
        /// frames, Stop keeps Update from advancing them, and then the last mesh and bone pose are
        /// applied directly.
        /// </summary>
        public void CorpseFrame()
        {
            Play(AnimationType.Death);
            Stop();
            _meshFilter.sharedMesh = _currentAnimationFrames[_currentAnimationFrames.Length - 1].FrameMesh;
            _currentFrameIndex = _currentAnimationFrames.Length - 1;
            RefreshBoneTransforms();
        }
        
        /// <summary>
        /// Setting the grip it already has does nothing. With isAnimSkip the creature is shown in
        /// the corpse pose; otherwise the current animation restarts from its start frame using the
        /// new grip's meshes.
        /// </summary>
        public void SetGrip(HandsGrip newGrip, bool isAnimSkip)
        {
            if (_currentGrip == newGrip)
                return;
            _currentGrip = newGrip;
            if (isAnimSkip)
            {
                CorpseFrame();
                return;
            }

            Play(CurrentAnimationType);
            RefreshBoneTransforms();
        }

        /// <summary>
        /// Checks only the BareHands table, which is the fallback Play uses, so true means that
        /// fallback has at least one frame for this type.
        /// </summary>
        public bool CanPlay(AnimationType animationType)
        {
            if (_packedActorMesh.GripAnimationMeshes.TryGetValue(HandsGrip.BareHands,
                    out var gripAnimationDic) &&
                gripAnimationDic.TryGetValue(animationType, out var animationFrames))
            {
                return animationFrames.Length != 0;
            }

            return false;
        }

        public void Play(AnimationType animationType)
        {
            // Cleared so that an earlier EndMove does not cut the new animation short on its first
            // frame step.
            _isInterrupted = false;
            // Grip-specific frames are preferred. A missing grip table, a missing animation or an
            // empty frame array falls back to BareHands, and if that also fails Play logs the
            // error and leaves the current playback untouched.
            if (!_packedActorMesh.GripAnimationMeshes.TryGetValue(_currentGrip,
                    out var gripAnimationDic) ||
                !gripAnimationDic.TryGetValue(animationType, out var animationFrames) ||
                animationFrames.Length == 0)
            {
                if (!_packedActorMesh.GripAnimationMeshes.TryGetValue(HandsGrip.BareHands,
                        out gripAnimationDic) ||
                    !gripAnimationDic.TryGetValue(animationType, out animationFrames) ||
                    animationFrames.Length == 0)
                {
                    Debug.LogError(
                        $"No frames found for animation type {animationType} in grip {_currentGrip} or in BareHands grip either.");
                    return;
                }
            }

            // The framerate comes from the preset entry for this animation type. An entry with no
            // keyframes aborts Play before any playback state changes.
            var keyFrames = _preset.keyFramesList.Find(k => k.AnimationType == animationType);
            if (keyFrames.Keyframes.Length == 0)
            {
                Debug.LogError($"No keyframes data found for animation type {animationType}");
                return;
            }

            
            
            SetTimeScale(animationType);

            _currentAnimationType = animationType;
                        
            _currentAnimationFrames = animationFrames;
            // For example, a framerate of 12 gives a frame duration of about 0.083 s.
            _frameDuration = 1f / keyFrames.Framerate;
            // A Walk started with _isLeftLeg set begins halfway through the cycle: 16 frames start
            // at index 8, and 15 frames start at index 7 because of integer division.
            _currentFrameIndex = animationType == AnimationType.Walk 
                ? (_isLeftLeg ? _currentAnimationFrames.Length / 2 : 0) 
                : 0;
            _timeSinceLastFrame = 0f;
            _processMove = animationType == AnimationType.Walk;
            _isPlaying = true;

            _meshFilter.sharedMesh = _currentAnimationFrames[_currentFrameIndex].FrameMesh;
            RefreshBoneTransforms();
            // Raised only after the first frame's mesh and bone pose are already applied.
            OnAnimationStart(animationType);
        }

        /// <summary>
        /// Idle always runs at scale 1, Walk uses MoveTimeScale times the global animation scale,
        /// and every other type uses the global scale alone.
        /// </summary>
        private void SetTimeScale(AnimationType animationType)
        {
            TimeScale = animationType switch
            {
                AnimationType.Idle => 1.0f,
                AnimationType.Walk => MoveTimeScale * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScale(),
                _ => SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScale()
            };
        }

        public void Stop()
        {
            _isPlaying = false;
        }

        /// <summary>
        /// Ends walking: it stops looping and marks the animation interrupted, so the next frame
        /// step in UpdateAnimation hands over to Idle. It also flips the start half used by the
        /// next Walk.
        /// </summary>
        public void EndMove()
        {
            _processMove = false;
            _isInterrupted = true;
            _isLeftLeg = !_isLeftLeg;
        }

        private void Update()
        {
            if (!_isPlaying)
                return;
            UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            if (_currentAnimationFrames == null || _currentAnimationFrames.Length == 0)
                return;

            // A TimeScale of 0 freezes playback without stopping it.
            _timeSinceLastFrame += Time.deltaTime * TimeScale;

            // At most one frame is advanced per Update, and the leftover time carries over. For
            // example, with a frame duration of 0.1 and 0.25 accumulated, one frame advances and
            // 0.15 remains for the next Update.
            if (_timeSinceLastFrame >= _frameDuration)
            {
                _timeSinceLastFrame -= _frameDuration;
                _currentFrameIndex++;
                
                if (_currentFrameIndex >= _currentAnimationFrames.Length ||
                    _isInterrupted)
                {
                    // Death never loops or hands over to Idle; it clamps to its last frame and
                    // stops.
                    if (_currentAnimationType == AnimationType.Death)
                    {
                        _currentFrameIndex = _currentAnimationFrames.Length - 1;
                        _meshFilter.sharedMesh = _currentAnimationFrames[_currentFrameIndex].FrameMesh;
                        RefreshBoneTransforms();
                        Stop();
                        return;
                    }
                    else
                    {
                        if (_processMove && _currentAnimationType == AnimationType.Walk)
                        {
                            // Wraps a looping walk back around, so index 16 of a 16-frame cycle
                            // becomes 0.
                            _currentFrameIndex %= _currentAnimationFrames.Length;// Loop
                        }
                        else
                        {
                            // Any other animation that ends or is interrupted switches to Idle.
                            // The return skips the mesh assignment below, because the index now
                            // belongs to the new Idle frames.
                            Play(AnimationType.Idle);
                            if (_currentAnimationFrames != null && _currentAnimationFrames.Length != 0)
                            {
                                _meshFilter.sharedMesh = _currentAnimationFrames[0].FrameMesh;
                                RefreshBoneTransforms();
                            }
                            return;
                        }
                    }
                }

                _meshFilter.sharedMesh = _currentAnimationFrames[_currentFrameIndex].FrameMesh;
                RefreshBoneTransforms();
            }
        }

        /// <summary>
        /// Poses each mapped bone from the current frame's stored local position and rotation. A
        /// frame with no bone data is skipped with a warning, so the bones keep their previous
        /// pose.
        /// </summary>
        private void RefreshBoneTransforms()
        {
            var frameData = _currentAnimationFrames[_currentFrameIndex];
            if (frameData.BonePositions == null)
            {
                Debug.LogWarning($"Bone data not found for current animation frame {_currentFrameIndex}");
                return;
            }

            foreach (var kvp in _boneMap)
            {
                var spriteId = kvp.Key;
                if (!string.IsNullOrEmpty(spriteId))
                {
                    if (frameData.BonePositions.TryGetValue(spriteId, out var boneTransformData))
                    {
                        kvp.Value.localPosition = boneTransformData.Position;
                        kvp.Value.localRotation = boneTransformData.Rotation;
                    }
                    else
                    {
                        Debug.LogWarning($"Bone transform data missing for bone ID {spriteId}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates one child GameObject per bone id under the mesh renderer's transform, keeping
        /// its default local transform. If an id is repeated, the map keeps the last object created
        /// for it.
        /// </summary>
        private void CreateBoneMap()
        {
            _boneMap.Clear();
            foreach (var boneId in _packedActorMesh.BonesIds)
            {
                var bone = new GameObject(boneId);
                bone.transform.SetParent(_meshRenderer.transform, false);
                var componentBone = bone.AddComponent<Bone>();
                componentBone.BoneId = boneId;
                _boneMap[boneId] = bone.transform;
            }
        }
    }
}
