/*
 * Asset data for one environment: the post-processing profile EnvironmentManager applies, an
 * ambient clip and a fade-out value.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New environment preset", menuName = "Data/EnvironmentPreset")]
    public class EnvironmentPreset : ScriptableObject
    {
        public VolumeProfile PostFXVolume;
        public AudioClip Ambient;
        public float AmbientFadeOut = 0.25f;
    }
}
