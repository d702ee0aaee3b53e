// Stand-in for the MasterAudio plug-in's SoundGroupVariation (not available here): one voice of a sound group,
// a scene object with an AudioSource (VarAudio). It is playing from MasterAudio.PlaySound until Stop.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : MonoBehaviour
    {
        [SerializeField] AudioSource m_audio;
        bool m_playing;

        internal float VolumePercentage { get; private set; } = 1f;

        public bool IsPlaying { get { return m_playing; } }

        public AudioSource VarAudio
        {
            get
            {
                if (m_audio == null)
                {
                    m_audio = GetComponent<AudioSource>();
                    if (m_audio == null) m_audio = gameObject.AddComponent<AudioSource>();
                }
                return m_audio;
            }
        }

        internal static SoundGroupVariation Create(string group)
        {
            bool assets = EngineLoop.BuildingAssets;
            EngineLoop.BuildingAssets = false; // a playing voice is a scene object
            try
            {
                GameObject voice = new GameObject();
                voice.name = group;
                return voice.AddComponent<SoundGroupVariation>();
            }
            finally
            {
                EngineLoop.BuildingAssets = assets;
            }
        }

        internal void Play(float volumePercentage, float pitch)
        {
            m_playing = true;
            AudioSource source = VarAudio;
            source.UnPause();
            source.time = 0f;
            source.pitch = pitch;
            AdjustVolume(volumePercentage);
        }

        public void Stop(bool stopEndDetection = false, bool skipLinked = false)
        {
            // Only the playing flag is cleared and both arguments are ignored, so the AudioSource
            // is left as it was. In MasterAudio, Stop halts the variation's audio.
            m_playing = false;
        }

        public void AdjustVolume(float volumePercentage)
        {
            VolumePercentage = volumePercentage;
            VarAudio.volume = volumePercentage * MasterAudio.MasterVolumeLevel;
        }

        void OnDestroy()
        {
            m_playing = false;
        }
    }
}
