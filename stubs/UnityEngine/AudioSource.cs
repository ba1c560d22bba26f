// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, AudioSettings, WWW for local sound files):
// a device that keeps its state (clip, playing, volume, time), records what plays and runs the filters
// (OnAudioFilterRead) on a buffer of the output's channel count.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
    public enum AudioType { OGGVORBIS = 14 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType { get; private set; }

        // Reads the length from an Ogg Vorbis file: the identification header gives the sample rate, the
        // granule position of the last page the number of samples.
        internal static AudioClip FromFile(string FileName, bool Stream)
        {
            AudioClip Clip = new AudioClip();
            Clip.name = Path.GetFileNameWithoutExtension(FileName);
            Clip.loadType = Stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
            byte[] Data = File.Exists(FileName) ? File.ReadAllBytes(FileName) : new byte[0];
            int Start = Data.Length > 27 ? 27 + Data[26] : 0;
            int Last = Data.Length - 27;
            while (Last >= 0 && !IsPage(Data, Last))
                --Last;
            if (Data.Length < Start + 16 || !IsPage(Data, 0) || Data[Start] != 1 || Last < 0)
            {
                Clip.loadState = AudioDataLoadState.Failed;
                return Clip;
            }
            int Frequency = BitConverter.ToInt32(Data, Start + 12);
            Clip.length = Frequency > 0 ? (float)BitConverter.ToInt64(Data, Last + 6) / Frequency : 0f;
            return Clip;
        }

        static bool IsPage(byte[] Data, int At)
        {
            return Data[At] == 'O' && Data[At + 1] == 'g' && Data[At + 2] == 'g' && Data[At + 3] == 'S';
        }
    }

    public class AudioSource : Behaviour
    {
        public struct PlayedClip
        {
            public AudioSource Source;
            public AudioClip Clip;
            public float Volume;
            public double Time;
        }

        public static List<PlayedClip> Played = new List<PlayedClip>();
        static readonly List<AudioSource> m_Playing = new List<AudioSource>();

        AudioClip m_Clip;
        float m_Time;
        double m_StartedAt = -1;   // unscaled time when play (re)started; -1 when stopped or paused
        bool m_Paused;

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }

        public AudioClip clip
        {
            get { return m_Clip; }
            set { Stop(); m_Clip = value; }
        }

        public bool isPlaying { get { Advance(); return m_StartedAt >= 0; } }

        public float time
        {
            get { Advance(); return m_Time; }
            set { Advance(); m_Time = value; if (m_StartedAt >= 0) m_StartedAt = Time.unscaledTime; }
        }

        public void Play()
        {
            if (m_Clip == null)
                return;
            if (isPlaying)
                m_Time = 0f;
            m_Paused = false;
            m_StartedAt = Time.unscaledTime;
            if (!m_Playing.Contains(this))
                m_Playing.Add(this);
            Played.Add(new PlayedClip { Source = this, Clip = m_Clip, Volume = volume, Time = Time.unscaledTime });
            MixBlock(new float[256 * AudioSettings.ChannelCount()]);
        }

        // The device's mixing of one block (Play mixes the first): the clip's frames, interleaved in the output's
        // channel count (clips are blank: silence), go through the filters on the source's object.
        public void MixBlock(float[] Data)
        {
            foreach (Component C in gameObject.m_Components.ToArray())
                if (C is MonoBehaviour Mb && !Mb.m_Destroyed && Mb.isActiveAndEnabled)
                    PlayerLoop.Send(Mb, "OnAudioFilterRead", Data, AudioSettings.ChannelCount());
        }

        public void Stop()
        {
            m_StartedAt = -1;
            m_Time = 0f;
            m_Paused = false;
            m_Playing.Remove(this);
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            m_StartedAt = -1;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused)
                return;
            m_Paused = false;
            m_StartedAt = Time.unscaledTime;
        }

        internal static void StopAll()
        {
            foreach (AudioSource Source in m_Playing.ToArray())
                Source.Stop();
        }

        // Moves the play position on with the clock; a clip that is not looped stops at its end.
        void Advance()
        {
            if (m_StartedAt < 0)
                return;
            double Now = Time.unscaledTime;
            m_Time += (float)(Now - m_StartedAt);
            m_StartedAt = Now;
            float Length = m_Clip != null ? m_Clip.length : 0f;
            if (loop && Length > 0f)
                m_Time %= Length;
            else if (m_Time >= Length)
                Stop();
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public static class AudioSettings
    {
        static AudioConfiguration m_Configuration = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo };

        public static AudioSpeakerMode driverCapabilities { get { return AudioSpeakerMode.Stereo; } }

        public static AudioConfiguration GetConfiguration() { return m_Configuration; }

        internal static int ChannelCount()
        {
            switch (m_Configuration.speakerMode)
            {
                case AudioSpeakerMode.Mono: return 1;
                case AudioSpeakerMode.Quad: return 4;
                case AudioSpeakerMode.Surround: return 5;
                case AudioSpeakerMode.Mode5point1: return 6;
                case AudioSpeakerMode.Mode7point1: return 8;
                default: return 2;
            }
        }

        // As in Unity, resetting the device stops every playing source.
        public static bool Reset(AudioConfiguration Config)
        {
            m_Configuration = Config;
            AudioSource.StopAll();
            return true;
        }
    }

    // Only local files (file:// URLs) are loaded; the load ends in the constructor.
    public class WWW
    {
        readonly string m_FileName;

        public bool isDone { get { return true; } }
        public string error { get; private set; }

        public WWW(string Url)
        {
            if (!Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                error = "Only file:// URLs can be loaded";
                return;
            }
            m_FileName = Uri.UnescapeDataString(Url.Substring("file://".Length));
            if (m_FileName.Length > 2 && m_FileName[2] == ':')
                m_FileName = m_FileName.Substring(1);
            if (!File.Exists(m_FileName))
                error = "Cannot open file " + m_FileName;
        }

        public AudioClip GetAudioClip(bool ThreeD, bool Stream)
        {
            return AudioClip.FromFile(m_FileName ?? string.Empty, Stream);
        }
    }
}
