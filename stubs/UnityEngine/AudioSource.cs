// Stand-in for UnityEngine's AudioSource (the Unity engine is not here): no sound device; the source keeps its
// settings, playback position (as set) and paused state.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        private float m_time;
        private bool m_playing;
        private bool m_paused;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public float time { get { return m_time; } set { m_time = value; } }

        // As Unity: a paused source is not playing.
        public bool isPlaying => m_playing && !m_paused;

        public void Play() { m_playing = true; m_paused = false; }
        public void Stop() { m_playing = false; m_paused = false; m_time = 0f; }
        public void Pause() { if (m_playing) m_paused = true; }
        public void UnPause() { m_paused = false; }
    }
}
