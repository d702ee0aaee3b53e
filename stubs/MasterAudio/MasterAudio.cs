// Stand-in for the MasterAudio plug-in (not available here): PlaySound hands out a variation of the named
// sound group that plays until it is stopped (no sound device: it only prints what plays), and keeps the
// master and playlist volumes. Each group has a few voices; a stopped one is reused, else the oldest is restarted.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        const int VoicesPerGroup = 4;
        static readonly Dictionary<string, List<SoundGroupVariation>> s_groups = new Dictionary<string, List<SoundGroupVariation>>();
        static float s_masterVolume = 1f;

        static MasterAudio()
        {
            EngineLoop.OnReset += () => { s_groups.Clear(); s_masterVolume = 1f; PlaylistMasterVolume = 1f; };
        }

        /// <summary>Scales every variation's volume; setting a new value prints it.</summary>
        public static float MasterVolumeLevel
        {
            get { return s_masterVolume; }
            set
            {
                if (value == s_masterVolume) return;
                s_masterVolume = value;
                Debug.Log("MasterAudio: master volume " + Format(value) + (value == 0f ? " (muted)" : ""));
                foreach (List<SoundGroupVariation> voices in s_groups.Values)
                    foreach (SoundGroupVariation voice in voices)
                        if (voice != null && voice.IsPlaying) voice.AdjustVolume(voice.VolumePercentage);
            }
        }

        public static float PlaylistMasterVolume { get; set; } = 1f;

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null,
            float delaySoundTime = 0f, string variationName = null)
        {
            string group = sType ?? "";
            List<SoundGroupVariation> voices;
            if (!s_groups.TryGetValue(group, out voices)) s_groups[group] = voices = new List<SoundGroupVariation>();
            voices.RemoveAll(v => v == null); // destroyed with the scene
            // voices are kept least recently started first
            SoundGroupVariation voice = voices.Find(v => !v.IsPlaying);
            if (voice == null && voices.Count >= VoicesPerGroup) voice = voices[0];
            if (voice == null) voice = SoundGroupVariation.Create(group);
            voices.Remove(voice);
            voices.Add(voice);

            float p = pitch ?? 1f;
            voice.Play(volumePercentage, p);
            Debug.Log("MasterAudio: play " + group + " volume " + Format(volumePercentage * s_masterVolume)
                + (s_masterVolume == 0f ? " (muted)" : "") + " pitch " + Format(p));
            return new PlaySoundResult(voice);
        }

        internal static string Format(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }

    public class PlaySoundResult
    {
        public PlaySoundResult(SoundGroupVariation variation)
        {
            ActingVariation = variation;
        }

        public SoundGroupVariation ActingVariation { get; private set; }
    }
}
