// Stand-in for UnityEngine (Unity 3.5/4.0): audio sources, clips, listener, reverb; plain holders, nothing is heard; playing follows the virtual clock; see README.md.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples, channels, frequency;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        // A silent clip: the start uses it for the named sounds and music.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            // The 3D and stream flags are ignored and the clip holds no sample data; only its
            // length follows from samples and frequency.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }
    public enum AudioReverbPreset
    {
        Off = 0, Generic = 1, PaddedCell = 2, Room = 3, Bathroom = 4, Livingroom = 5, Stoneroom = 6, Auditorium = 7, Concerthall = 8,
        Cave = 9, Arena = 10, Hangar = 11, CarpetedHallway = 12, Hallway = 13, StoneCorridor = 14, Alley = 15, Forest = 16, City = 17,
        Mountains = 18, Quarry = 19, Plain = 20, ParkingLot = 21, SewerPipe = 22, Underwater = 23, Drugged = 24, Dizzy = 25, Psychotic = 26, User = 27
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, panLevel = 1f;
        public bool loop, mute, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        bool playing;
        float start, position, oneShotEnd;   // start: the virtual time at which the clip's position was 0
        float length { get { return clip != null ? clip.length : 0f; } }
        float Position()
        {
            if (!playing) return position;
            float t = Time.time - start;
            return loop ? (length > 0 ? t % length : 0f) : Math.Min(t, length);
        }
        public bool isPlaying { get { return playing && (loop || Time.time - start < length) || Time.time < oneShotEnd; } }
        public float time { get { return Position(); } set { position = value; start = Time.time - value; } }
        public int timeSamples
        {
            get { return clip != null ? (int)(Position() * clip.frequency) : 0; }
            set { time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f; }
        }
        public void Play()
        {
            if (clip == null) return;
            if (playing || position >= length) position = 0;
            playing = true; start = Time.time - position;
        }
        public void Pause() { position = Position(); playing = false; }
        public void Stop() { playing = false; position = 0; oneShotEnd = 0; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShotEnd = Math.Max(oneShotEnd, Time.time + clip.length); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.Play();
            Object.Destroy(go, clip.length);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
        /// <summary>
        /// Always fills the array with zeros, unlike Unity, which writes the listener's spectrum.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset = AudioReverbPreset.Generic;
    }
}
