// Stand-in for the engine's video player: it keeps its target and play state and shows no frames.
using System;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}
