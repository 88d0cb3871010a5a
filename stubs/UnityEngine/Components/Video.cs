// Stand-in of the Unity engine for headless runs: VideoPlayer as plain state (nothing is decoded or shown).
namespace UnityEngine.Video
{
    /// <summary>A player without a clip: it has no frames, so a started video has played to its end at the next frame.</summary>
    public class VideoPlayer : Behaviour
    {
        [field: System.NonSerialized] public bool isPlaying { get; private set; }

        /// <summary>The index of the frame shown; -1 before the first.</summary>
        [field: System.NonSerialized] public long frame { get; private set; } = -1;

        public ulong frameCount => 0;

        public void Play()
        {
            isPlaying = true;
            if (frame < 0) frame = 0;
        }

        public void Stop()
        {
            isPlaying = false;
            frame = -1;
        }

        void Update()
        {
            if (!isPlaying) return;
            if ((ulong)(frame + 1) >= frameCount) isPlaying = false;
            else frame++;
        }
    }
}
