/*
 * A static Unity sound engine that keeps a fixed pool of AudioSource channels under one persistent
 * parent object. The first MaxChannel slots play effects, the second-to-last slot plays the music
 * or ambience track, and the last slot holds a track that is fading out. The name-based Play
 * resolves an object name and a clip name through Sound.ini into a cached CRandomSound, following
 * redirections and a family fallback. It then picks a weighted clip variant and hands it to a free
 * or matching effect channel, which can be parented to a bound object. PlayTrack swaps the track
 * and fading AudioSources and crossfades them in a coroutine. Save and Load must read and write
 * the same channel fields in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CSoundEngine {
    /// <summary> Reserved for [obj]#[name] = [fx] . </summary>
    public const string es_NoFx = "<None>";

    /// <summary>
    /// Init loads this from Sound.ini only while it is null, and the lookup cache and voice lists
    /// are built in the same step.
    /// </summary>
    public static CTooIni m_Ini;

    /// <summary> "[Ambience]FadeOut" keys not supported,
    /// only [Ambience][FadeOut] has to be used. </summary>
    static Dictionary<string, Dictionary<string, CRandomSound>> m_NameToSoundTriggerList;
    public static GameObject m_AudioSourceParent;
    /// <summary>
    /// The slot layout is effects at 0..m_NbFxChannel-1, the track at GetTrackIndex(), and the
    /// fading-out source in the last slot.
    /// </summary>
    public static CChannel[] m_Channel;
    /// <summary>
    /// Only Pause reads this array, and it treats these channels as following the effect channels.
    /// It may be null.
    /// </summary>
    public static CChannel[] m_ExtraChannel;
    /// <summary>
    /// This is the highest index reached by the free-channel search in Play. It equals
    /// m_NbFxChannel when no channel was free.
    /// </summary>
    public static int m_MaxChannelUsed;
    /// <summary>
    /// This counts the effect channels parented to a bound object. Unbound skips its scan when it
    /// is zero, so Play and Unbound must keep it in step.
    /// </summary>
    public static int m_NbChannelBoundToObj;
    public static int m_NbFxChannel;

    /// <summary>
    /// The track volume for ambience, before the weather scale is applied. Init reads it from
    /// CToo.m_Ini.
    /// </summary>
    public static float m_AmbienceVolume;
    public static float m_MusicVolume;
    /// <summary> Set by CWeatherEngine. </summary>
    public static float m_AmbienceTrackVolumeScale;
    /// <summary>
    /// Index 0 holds the male voice tokens and index 1 the female ones, each split from a comma
    /// list in the [Voices] section.
    /// </summary>
    public static string[][] m_Voice;

    /// <summary>
    /// Writes every slot except the last fading-out one. For each slot it writes a busy flag and,
    /// for a busy slot or the track, its details. It then always writes the bound object and the
    /// local position.
    /// </summary>
    public static void Save(CTooFile Fp) {
        // Written as a signed byte, -2 marks the versioned format, because older streams began
        // with the non-negative bound-channel count. Load reads it back as version 2, which adds
        // the clip file name and the m_Unique flag.
        int i = -2; // Negative for the new version
        Fp.WriteByte(unchecked((byte)i));

        Fp.WriteByte((byte) m_NbChannelBoundToObj);

        for (i = 0; i < m_Channel.Length - 1 ; i++) {
            CChannel Channel = m_Channel[i];
            bool Busy = Channel.IsBusy();
            // The track is written even when it is idle, so its clip name and mode survive a
            // reload.
            bool IsTrack = i == GetTrackIndex();
            Fp.WriteBool(Busy);
            if (Busy || IsTrack) {
                if (!IsTrack) {
                    Fp.WriteString(Channel.m_ObjName);
                    Fp.WriteString(Channel.m_ClipName);
                    // Empty strings stand in for null here. Load turns an empty family back into
                    // null, and an empty clip name makes it resolve the clip from the ini again.
                    Fp.WriteString(Channel.m_ObjFamily ?? string.Empty);
                    Fp.WriteString(Channel.m_AudioSource.clip != null && Channel.m_AudioSource.clip.name != null
                        ? Channel.m_AudioSource.clip.name : string.Empty);
                } else
                    Fp.WriteString(Channel.m_ClipName ?? string.Empty);
                Fp.WriteBool(Channel.m_CanPause);
                Fp.WriteBool(Channel.m_Unique);
                Fp.WriteFloat(Channel.m_AudioSource.time);
                // The track stores its mode in the place where effect channels store their volume.
                // Load recomputes the track volume from that mode.
                if (IsTrack)
                    Fp.WriteInt((int) m_CurrentTrackMode);
                else
                    Fp.WriteFloat(Channel.m_AudioSource.volume);
                Fp.WriteBool(Channel.m_AudioSource.loop);
            }
            // These two are written for every slot, busy or not, so Load reads them without any
            // condition.
            Channel.m_BoundToObj.Save(Fp);
            Fp.Write(Channel.m_AudioSource.transform.localPosition);
        }
    }

    /// <summary>
    /// Reads back exactly what Save wrote, slot by slot.
    /// </summary>
    public static void Load(CTooFile Fp) {
        // Reading the byte as signed tells the formats apart. For example, 0xFE gives -2, so
        // Version becomes 2 and the count is read next. A leading 3 instead means three bound
        // channels and Version 0.
        int Version = (sbyte) Fp.ReadByte();
        if (Version < 0) {
            Version = -Version;
            m_NbChannelBoundToObj = Fp.ReadByte();
        } else {
            m_NbChannelBoundToObj = Version;
            Version = 0;
        }

        for (int i = 0; i < m_Channel.Length - 1 ; i++) {
            CChannel Channel = m_Channel[i];
            bool Busy = Fp.ReadBool();
            bool IsTrack = i == GetTrackIndex();
            bool Replay = true;
            if (Busy || IsTrack) {
                if (!IsTrack) {
                    Channel.m_ObjName = Fp.ReadString();
                    Channel.m_ClipName = Fp.ReadString();
                    Channel.m_ObjFamily = Fp.ReadString();
                    if (Channel.m_ObjFamily.Length == 0)
                        Channel.m_ObjFamily = null;
                    string s = string.Empty;
                    // Version 0 streams have no clip file-name string.
                    if (Version > 0) // Opti: Check for old version
                        s = Fp.ReadString();
                    // A saved clip name is a full path set by LoadClip. For example,
                    // ".../Sounds/Door.ogg" is reduced to "Door", and LoadClip looks it up again
                    // under "Sounds/". Without a saved name, GetClip rolls a variant again, which
                    // may differ from the one that was playing.
                    if (s.Length > 0) {
                        Channel.m_AudioSource.clip = LoadClip(System.IO.Path.GetFileNameWithoutExtension(s), false);
                    } else {
                        Channel.m_AudioSource.clip = GetClip(Channel.m_ObjName, Channel.m_ClipName, Channel.m_ObjFamily);
                    }
                } else {
                    string ClipName = Fp.ReadString();
                    // If the same music is already on the track, Replay stays false and the track
                    // keeps playing without interruption. The saved time is then ignored.
                    if (ClipName != Channel.m_ClipName) { // Change music ? load !
                        Channel.m_ClipName = ClipName;
                    } else
                        Replay = false;
                }
                Channel.m_CanPause = Fp.ReadBool();
                // Streams older than version 2 have no flag, so the value defaults to true.
                Channel.m_Unique = Version > 1 ? Fp.ReadBool() : true;
                // The float must be read even when it is ignored, or every later field would be
                // misaligned.
                if (Replay)
                    Channel.m_AudioSource.time = Fp.ReadFloat();
                else
                    Fp.ReadFloat();
                if (!IsTrack)
                    Channel.m_AudioSource.volume = Fp.ReadFloat();
                else {
                    m_CurrentTrackMode = (ETrackMode) Fp.ReadInt();
                }
                Channel.m_AudioSource.loop = Fp.ReadBool();

                if (IsTrack) {
                    // The track volume comes from the current mode and settings, not from the
                    // stream. A zero volume makes the track count as idle, and its clip is not
                    // loaded.
                    Channel.m_AudioSource.volume = GetCurrentTrackVolume();
                    Busy = !CMath.IsZero(Channel.m_AudioSource.volume);
                    if (Busy && Channel.m_ClipName.Length > 0) {
                        if (Replay)
                            Channel.m_AudioSource.clip = LoadClip(Channel.m_ClipName, true);
                    }
                }
            }

            // If the bound object cannot be restored, the channel is not replayed. The local
            // position is still read to keep the stream aligned.
            if (!Channel.m_BoundToObj.Load(Fp))
                Busy = false;
            // The bound count was taken from the stream's header and is not recounted here.
            if (Channel.m_BoundToObj.m_Obj != null)
                Channel.m_AudioSourceObj.transform.parent = Channel.m_BoundToObj.m_Obj.transform;
            else
                Channel.m_AudioSourceObj.transform.parent = m_AudioSourceParent.transform;
            Channel.m_AudioSourceObj.transform.localPosition = Fp.ReadVector3();

            // When the track music is unchanged, its playback state is left exactly as it is.
            if (Replay) {
                if (Busy)
                    Channel.m_AudioSource.Play();
                else
                    Channel.m_AudioSource.Stop();
            }
        }
    }

    /// <summary>
    /// The prefab needs an AudioSource component, because Init fetches it from each instance.
    /// </summary>
    public static UnityEngine.Object GetAudioSourcePrefab() {
        return Resources.Load("Specifics/Data/AudioSource", typeof(GameObject));
    }

    public const string es_ChannelName = "Channel#";

    /// <summary>
    /// The ini, cache and voices are created once, but the channels are rebuilt on each call. The
    /// default of 16 gives 18 slots: "Channel#0".."Channel#15", slot 16 "Ambience" (the track) and
    /// slot 17 "FadingOut".
    /// </summary>
    public static void Init(int MaxChannel = 16) {
        if (m_Ini == null) {
            m_Ini = new CTooIni("Specifics/Ini/Sound.ini", true);
            m_NameToSoundTriggerList = new Dictionary<string, Dictionary<string, CRandomSound>>();

            m_Voice = new string[2][];
            m_Voice[0] = CToo.GetToken(m_Ini.GetString("Voices", "Male", "01"), ',');
            m_Voice[1] = CToo.GetToken(m_Ini.GetString("Voices", "Female", "01"), ',');
        }

        m_AudioSourceParent = new GameObject("SoundEngine");
        // This keeps every channel source alive across scene loads.
        Object.DontDestroyOnLoad(m_AudioSourceParent);
        m_Channel = new CChannel[MaxChannel + 2];

        Object Prefab = GetAudioSourcePrefab();
        Debug.Log("Initializing Sound with " + MaxChannel + " Channels\n");
        for (int i = 0; i < m_Channel.Length; i++) {
            m_Channel[i] = new CChannel();

            GameObject AudioSourceObj = Object.Instantiate(Prefab) as GameObject;
            m_Channel[i].m_AudioSourceObj = AudioSourceObj;
            AudioSourceObj.transform.parent = m_AudioSourceParent.transform;
            if (i < MaxChannel)
                AudioSourceObj.name = es_ChannelName + i;
            else // Extra Channel for blending ambiance
                AudioSourceObj.name = (i == m_Channel.Length-1) ? "FadingOut" : "Ambience";
            m_Channel[i].m_AudioSource = AudioSourceObj.GetComponent<AudioSource>();
            // In Unity a lower priority number is more important. Effects use 50, while PlayTrack
            // sets the track to 0.
            m_Channel[i].m_AudioSource.priority = 50;
            m_Channel[i].m_BoundToObj = new CBoundObj();
        }

        m_NbChannelBoundToObj = 0;
        // The effect count excludes the track and fading-out slots, so loops bounded by
        // m_NbFxChannel never touch those two.
        m_NbFxChannel = m_Channel.Length - 2; // Last is for ambience

        CBoundObj.m_Default = new CBoundObj();
        AudioListener.volume = CToo.m_Ini.GetFloat("Sound", "MasterVol", 1.0f);
        m_AmbienceVolume = CToo.m_Ini.GetFloat("Sound", "AmbienceVol", 0.6f);
        m_MusicVolume = CToo.m_Ini.GetFloat("Sound", "MusicVolume", 0.8f);

        // The trailing slash lets LoadClip append a clip name directly.
        m_MusicPath = CToo.m_Ini.GetString("Sound", "MusicPath", "Music") + '/';

        // This must run after the channels exist, because SetSpeakerMode touches the track and
        // fading sources.
        InitSpeakerMode();
    }

    // -- Surround --
    public static AudioConfiguration m_AudioConfiguration;

    // Index: 0 -- 1 -- 2 ----- 3 --- 4
    // Mode: Stereo 5.1 Surround Mono Pro-Logic
    public static AudioSpeakerMode[] m_ValidSpeakerMode = { AudioSpeakerMode.Stereo,
        AudioSpeakerMode.Mode5point1, AudioSpeakerMode.Surround,  AudioSpeakerMode.Mono, AudioSpeakerMode.Prologic};
    public const int es_1stSpeakerSurround = 2;
    public static int m_SpeakerMode;
    public static int m_DefaultSpeakerMode;

    /// <summary>
    /// Maps the current configuration and the driver capabilities to table indices, and uses the
    /// driver value as the ini default. RestartAmbience is false, so startup neither rewrites the
    /// ini nor restarts the track.
    /// </summary>
    static void InitSpeakerMode() {
        m_AudioConfiguration = AudioSettings.GetConfiguration();
        m_SpeakerMode = GetSpeakerMode(m_AudioConfiguration.speakerMode);
        m_DefaultSpeakerMode = GetSpeakerMode(AudioSettings.driverCapabilities);

        int Mode = CToo.m_Ini.GetInt("Audio", "SpeakerMode", m_DefaultSpeakerMode, true);
        Debug.LogFormat("[Audio] Current Speaker Mode : {0} ; Drivers cap : {1} ; Setting to : {2}\n",
            m_AudioConfiguration.speakerMode, AudioSettings.driverCapabilities, m_ValidSpeakerMode[Mode]);
        SetSpeakerMode(Mode, false);
    }

    /// <summary>
    /// A linear search over m_ValidSpeakerMode. An unlisted mode asserts and falls back to index 0,
    /// which is Stereo.
    /// </summary>
    static int GetSpeakerMode(AudioSpeakerMode Mode) {
        for (int i = 0; i < m_ValidSpeakerMode.Length; ++i) {
            if (m_ValidSpeakerMode[i] == Mode)
                return i;
        }

        CAssert.Check(false, string.Format("Not a supported Speaker Mode '{0}' ?!?", Mode));
        return 0;
    }

    /// <summary>
    /// The upmix component is added or removed on both track sources on every call. Only after that
    /// does an unchanged mode return early.
    /// </summary>
    public static void SetSpeakerMode(int Mode, bool RestartAmbience = true) {
        // This relies on Unity's enum order. Quad and higher (Surround, 5.1, Pro-Logic) get the
        // upmix, while Stereo and Mono do not.
        bool NeedUpmix = (int) m_ValidSpeakerMode[Mode] >= (int) AudioSpeakerMode.Quad;
        for (int i = 0; i < 2; ++i) {
            // PlayTrack swaps these two sources between roles, so both must carry the same
            // setting.
            AudioSource As = (i == 0 ? GetTrack() : GetFadingOut()).m_AudioSource;
            CDspStereoUpmix Upmix = As.GetComponent<CDspStereoUpmix>();
            if (NeedUpmix) {
                if (Upmix == null)
                    As.gameObject.AddComponent<CDspStereoUpmix>();
            } else {
                if (Upmix != null)
                    Object.Destroy(Upmix);
            }
        }

        if (Mode == m_SpeakerMode)
            return;

        m_AudioConfiguration.speakerMode = m_ValidSpeakerMode[Mode];
        m_SpeakerMode = Mode;
        bool Res = AudioSettings.Reset(m_AudioConfiguration);
        Debug.LogFormat("Change to Speaker Mode {0}: {1}", m_AudioConfiguration.speakerMode, Res ? "Success" : "Failure");
        if (RestartAmbience) {
            // The mode is saved and the current track is restarted only on this path, that is,
            // when the call does not come from InitSpeakerMode.
            CToo.m_Ini.SetValue("Audio", "SpeakerMode", Mode);
            PlayTrack(GetTrack().m_ClipName, m_CurrentTrackMode, true, true, true);
        }
    }

    /// <summary>
    /// A null Obj matches every effect channel bound to anything, and a non-null Obj matches only
    /// channels bound to it. Each match is reparented to the engine root, stopped if busy, and
    /// removed from the bound count.
    /// </summary>
    public static void Unbound(GameObject Obj) {
        if (m_NbChannelBoundToObj > 0) {
            for (int s = 0; s < m_NbFxChannel; s++) {
                if (Obj == null) {
                    if (m_Channel[s].m_BoundToObj.m_Obj == null)
                        continue;
                } else if (m_Channel[s].m_BoundToObj.m_Obj != Obj)
                    continue;
                CChannel Ch = m_Channel[s];
                Ch.m_BoundToObj.Set(null);
                Ch.m_AudioSourceObj.transform.parent = m_AudioSourceParent.transform;
                if (Ch.IsBusy())
                    Ch.Stop();
                m_NbChannelBoundToObj--;
            }
        }
    }

    public static void UnbounAll() {
        Unbound(null);
    }

    /// <summary>
    /// The track is the second-to-last slot, for example index 16 of 18.
    /// </summary>
    public static int GetTrackIndex() {
        return m_Channel.Length - 2;
    }
    public static CChannel GetTrack() {
        return m_Channel[GetTrackIndex()];
    }
    public static CChannel GetFadingOut() {
        return m_Channel[m_Channel.Length - 1];
    }

    public enum ETrackMode { e_Music, e_Ambience, e_Nb, };
    public static ETrackMode m_CurrentTrackMode;

    /// <summary>
    /// For example, ambience with AmbienceVol 0.6 and a weather scale of 0.5 gives 0.3, while music
    /// uses m_MusicVolume directly.
    /// </summary>
    public static float GetCurrentTrackVolume() {
        return m_CurrentTrackMode == ETrackMode.e_Music ? m_MusicVolume : m_AmbienceVolume * m_AmbienceTrackVolumeScale;
    }

    public static bool IsTrackPlaying() {
        CChannel Track = GetTrack();
        return Track.m_AudioSource.clip != null && Track.m_AudioSource.isPlaying;
    }

    /// <summary>
    /// The same clip already playing returns early unless Force is set. A fade is used only when
    /// something is currently audible. A zero target volume clears the clip and starts nothing.
    /// </summary>
    public static void PlayTrack(string ClipName = "MainMenu", ETrackMode Track = ETrackMode.e_Music,
            bool Loop = true, bool NeedFading = true, bool Force = false) {
        CChannel Channel = GetTrack();
        m_CurrentTrackMode = Track;

        if (ClipName == Channel.m_ClipName && Force == false && IsTrackPlaying())
            return;

        if (NeedFading)
            NeedFading = IsTrackPlaying();
        Channel.m_ClipName = ClipName;
        float FinalVolume = GetCurrentTrackVolume();
        if (CMath.IsZero(FinalVolume)) {
            Channel.m_AudioSource.clip = null;
            return;
        }

        CChannel NewPending = null;
        float StartVolume = 0;
        if (NeedFading) {
            // The sources are swapped so that the one currently playing becomes the fading-out
            // source without a break, and the spare one becomes the track. The GameObject names
            // are swapped too, so names follow roles.
            NewPending = GetFadingOut();
            // StartVolume stays 0 unless the fading source holds a clip named exactly ClipName. In
            // that case the fade-in starts from that source's current volume.
            if (NewPending.m_AudioSource.clip != null && NewPending.m_AudioSource.clip.name == ClipName)
                StartVolume = NewPending.m_AudioSource.volume;
            CToo.Swap(ref NewPending.m_AudioSource, ref Channel.m_AudioSource);
            string Tmp = NewPending.m_AudioSource.name;
            NewPending.m_AudioSource.name = Channel.m_AudioSource.name;
            Channel.m_AudioSource.name = Tmp;
        }

        Channel.m_AudioSource.clip = LoadClip(ClipName, true);
        if (Channel.m_AudioSource.clip == null)
            Debug.LogWarningFormat("Couldn't load music '{0}'", ClipName);
        Channel.m_AudioSource.time = 0;
        // With a fade, FadingAmbience raises the volume from StartVolume. Without one, the target
        // volume is set at once.
        Channel.m_AudioSource.volume = NeedFading ? StartVolume : FinalVolume;
        Channel.m_AudioSource.loop = Loop;
        // A blend of 0 makes the track fully 2D, and priority 0 makes it the most important
        // source.
        Channel.m_AudioSource.spatialBlend = 0;
        Channel.m_AudioSource.priority = 0;
        Channel.Play(false);

        if (NeedFading) {
            // Only one crossfade runs at a time. Stopping an earlier one leaves its sources at
            // whatever volumes they had reached.
            if (m_CurrentFading != null)
                CToo.StopCoroutine(m_CurrentFading);
            m_CurrentFading = CToo.StartCoroutine(FadingAmbience(FinalVolume, Channel.m_AudioSource, NewPending.m_AudioSource));
        }
    }

    static Coroutine m_CurrentFading;

    /// <summary>
    /// Over 3 s of unscaled time, so it also runs while the game is paused, To rises as a ratio of
    /// the live track volume up to 1, and From falls linearly toward 0. From is then stopped.
    /// </summary>
    public static IEnumerator FadingAmbience(float Volume, AudioSource To, AudioSource From) {
        float StartToVolume = GetCurrentTrackVolume();
        float StartFromVolume = From.volume;

        // The absolute volume is turned into a ratio of the target. For example, 0.2 against 0.8
        // gives 0.25 and SpeedTo 0.25 per second, so every starting point reaches 1 after 3 s.
        StartToVolume = StartToVolume > 0 ? To.volume / StartToVolume : 0;

        float SpeedTo = (1.0f - StartToVolume)/3.0f;  // 3 s
        // For example, a From volume of 0.8 drops by about 0.267 per second and reaches 0.4 after
        // 1.5 s.
        float SpeedFrom = (0.0f - StartFromVolume)/3.0f;  // 3 s

        From.volume = StartFromVolume;

        while (true) {
            StartToVolume += Time.unscaledDeltaTime * SpeedTo;
            if (StartToVolume >= 1) // Ensuring it will be 1
                break;
            // Reading the target each frame lets changes to the music volume or weather scale
            // apply during the fade.
            To.volume = StartToVolume * GetCurrentTrackVolume();
            From.volume += Time.unscaledDeltaTime * SpeedFrom;

            yield return null;
        }
		
        // This sets the exact target, since the loop breaks before applying the last step.
        To.volume = GetCurrentTrackVolume();
        From.Stop();

        m_CurrentFading = null;
    }

    public static void StopAmbience() {
        // Only the track source is stopped. The fading source and any running crossfade are left
        // alone.
        GetTrack().m_AudioSource.Stop();
    }

    public enum EPlayMode {
        e_NoDuplicate, //   No duplicate clip allowed
        e_AllowDuplicate, // Original one (on stop/re-start sound even for small interval)
        e_Unique, // No duplicate allowed at all, with and without CBoundObj
        };

    public static string m_MusicPath;

    /// <summary>
    /// The name-based Play sets this even when sound effects are off, and sets it to null when no
    /// sound was found.
    /// </summary>
    public static AudioClip m_LastPlayedClip;

    /// <summary>
    /// e_AllowDuplicate takes the first idle effect channel. e_NoDuplicate returns if a channel
    /// with the same binding is already busy with this clip. e_Unique reuses the first m_Unique
    /// channel with the same binding, so a null Clip stops a looping unique sound without starting
    /// a new one.
    /// </summary>
    public static void Play(AudioClip Clip, string ObjName, string ClipName, string ObjFamily, Vector3 Pos,
        CBoundObj BoundToObj = null, float Volume = 1.0f, bool CanPause = true, EPlayMode PlayMode = EPlayMode.e_AllowDuplicate,
        float Pan = 0 /* -1 .. 1 */) {

        CChannel pChannel = null;

        if (PlayMode != EPlayMode.e_AllowDuplicate) {
            for (int i = 0; i < m_NbFxChannel; i++) {
                CChannel Ch = m_Channel[i];

                // The same binding means both are unbound, or both are bound to the same
                // GameObject.
                if ((BoundToObj == null && Ch.m_BoundToObj.m_Obj == null) ||
                    (BoundToObj != null && Ch.m_BoundToObj.m_Obj == BoundToObj.m_Obj)) {

                    if (PlayMode == EPlayMode.e_NoDuplicate) {
                        if (Ch.m_AudioSource.clip == Clip && Ch.IsBusy())
                            return;
                    } else {
                        if (Ch.m_Unique == false)
                            continue;
                        if (Ch.m_AudioSource.clip == Clip &&  Ch.m_AudioSource.loop)
                            return;
                        if (Ch.IsBusy() && (Ch.m_AudioSource.loop || Clip != null)) {
                            Ch.Stop();
                        }
                        pChannel = Ch;
                        break;
                    }
                }
            } // Check if it exist already to not replayed it
        }

        // This check comes after the scan, so a null clip can still stop a unique channel.
        if (Clip == null)
            return;

        // When every effect channel is busy, i ends at m_NbFxChannel and the sound is dropped.
        if (pChannel == null) {
            int i = 0;
            for (; i < m_NbFxChannel; i++) {
                CAssert.Check(m_Channel[i].m_AudioSource != null, "AudioSource #" + i + " is null");
                if (!m_Channel[i].IsBusy()) {
                    pChannel = m_Channel[i];
                    break;
                }
            }

            m_MaxChannelUsed = Mathf.Max(m_MaxChannelUsed, i);
        }

        if (pChannel != null) {
            AudioSource As = pChannel.m_AudioSource;
            As.clip = Clip;
            As.time = 0;
            pChannel.m_CanPause = CanPause;
            pChannel.m_Unique = PlayMode == EPlayMode.e_Unique;
            // The sound is 3D when it is bound or given a non-zero position. An unbound sound at
            // exactly Vector3.zero therefore plays in 2D.
            As.spatialBlend = BoundToObj != null || Pos != Vector3.zero ? 1.0f : 0;
            // The bound count changes only when the channel switches between bound and unbound.
            // Rebinding it to another object keeps the count.
            if ((BoundToObj == null) != (pChannel.m_BoundToObj.m_Obj == null)) {
                if (BoundToObj != null) {
                    CAssert.Check(BoundToObj.m_Obj != null, string.Empty);
                    m_NbChannelBoundToObj++;
                } else
                    m_NbChannelBoundToObj--;
            }
            if (BoundToObj != null) {
                pChannel.m_AudioSourceObj.transform.parent = BoundToObj.m_Obj.transform;
                pChannel.m_AudioSourceObj.transform.localPosition = Pos;
            } else {
                pChannel.m_AudioSourceObj.transform.parent = m_AudioSourceParent.transform;
                pChannel.m_AudioSourceObj.transform.localPosition = Pos;
            }
            pChannel.m_ObjName = ObjName;
            pChannel.m_ClipName = ClipName;
            pChannel.m_ObjFamily = ObjFamily;
            pChannel.m_AudioSource.volume = Volume;
            pChannel.m_AudioSource.panStereo = Pan;
            pChannel.m_BoundToObj.Set(BoundToObj);
            // Looping is decided by the name. It loops if the name ends in "Loop", or if "Loop."
            // starts 8 characters from the end, which means a 3-letter extension follows. For
            // example, ".../RainLoop.ogg" loops and "Rain.ogg" does not.
            int i = Clip.name.IndexOf("Loop.");
            pChannel.m_AudioSource.loop = CToo.EndsWith(Clip.name, "Loop") || (i >= 0 && i == Clip.name.Length - 8);
            // The channel takes the loader from the latest LoadClip, so IsBusy and Play wait for
            // it. The global reference is cleared whether or not anything played.
            pChannel.m_WwwLoader = m_WwwLoader;
            pChannel.Play(CanPause);
        }
        m_WwwLoader = null;
    }

    /// <summary>
    /// All three names must match exactly. A null family matches only channels stored with a null
    /// family.
    /// </summary>
    public static void Stop(string ObjName, string ClipName, string ObjFamily = null) {
        for (int i = 0; i < m_NbFxChannel; i++)
            if (m_Channel[i].m_ObjName == ObjName && m_Channel[i].m_ClipName == ClipName && m_Channel[i].m_ObjFamily == ObjFamily)
                m_Channel[i].Stop();
    }

    public static int Play2D(string ObjName, string ClipName, string ObjFamily = null,
        float Volume = 1.0f, bool CanPause = false, float Pan = 0, int Index = -1, bool AllowDuplicate = true) {
        // No position and no binding make this a 2D sound. Disallowing duplicates maps to
        // e_NoDuplicate.
        return Play(ObjName, ClipName, Vector3.zero, null, ObjFamily, Volume, CanPause,
            AllowDuplicate ? EPlayMode.e_AllowDuplicate : EPlayMode.e_NoDuplicate, Pan, Index);
    }

    public static void Play2D(AudioClip Clip, string ClipName = null, string ObjName = null, string ObjFamily = null,
        float Volume = 1.0f, bool CanPause = false, float Pan = 0, int Index = -1, bool AllowDuplicate = true) {
        Play(Clip, ObjName ?? string.Empty, ClipName ?? Clip.name, ObjFamily, Vector3.zero, null, Volume, CanPause,
            AllowDuplicate ? EPlayMode.e_AllowDuplicate : EPlayMode.e_NoDuplicate, Pan);
    }

    /// <summary>
    /// Resolves the names, picks a variant at random or by Index (which also scales Volume), and
    /// plays it only when CGameSys.m_SoundFx is set. Returns the variant index so a caller can
    /// replay the same one, or the unchanged Index when no sound was found.
    /// </summary>
    public static int Play(string ObjName, string ClipName, Vector3 Pos,
        CBoundObj BoundToObj = null, string ObjFamily = null, float Volume = 1.0f,  bool CanPause = true,
        EPlayMode PlayMode = EPlayMode.e_Unique, float Pan = 0, int Index = -1) {
        // Clears a loader left by an unrelated LoadClip so it is not attached to this sound.
        m_WwwLoader = null;

        CRandomSound Snd = GetRandomSound(ObjName, ClipName, ObjFamily);
        if (Snd != null) { // Choose a different WAV each time
            if (Index < 0)
                m_LastPlayedClip = Snd.GetClip(ref Volume, out Index);
            else
                m_LastPlayedClip = Snd.GetClipByIndex(Index, ref Volume);
        } else
            m_LastPlayedClip = null;

        if (CGameSys.m_SoundFx) {
            Play(m_LastPlayedClip, ObjName, ClipName, ObjFamily, Pos, BoundToObj, Volume, CanPause,
                PlayMode, Pan);
        }

        return Index;
    }

    public static CRandomSound GetRandomSound(string ObjName, string ClipName, string ObjFamily = null) {
        int i = ObjName.IndexOf('^');
        // For example, "Wolf^8C00" becomes "Wolf".
        if (i >= 0) // Remove variations for 3d monsters names which are named 'Name^0000', '^8C00', etc..
            ObjName = ObjName.Substring(0, i);

        Dictionary<string, CRandomSound> List;
        if (!m_NameToSoundTriggerList.TryGetValue(ObjName, out List))
            m_NameToSoundTriggerList[ObjName] = List = new Dictionary<string, CRandomSound>();

        CRandomSound RandSnd;
        // On a cache miss, the clip name is looked up in the object's section, then along that
        // section's Redir chain, then once more with the family as the object name.
        if (!List.TryGetValue(ClipName, out RandSnd)) {
            RandSnd = null;
            string SoundInfo = null;
            string oObjName = ObjName;
            while (true) {
                // With no ini entry, the default file name is the object name plus the clip name,
                // so object "Door" with clip "Open" loads "Sounds/DoorOpen".
                SoundInfo = ObjName + ClipName;
                CTooIni.CSection Sec = m_Ini.FindSection(ObjName, false);
                if (Sec != null) {
                    SoundInfo = Sec.GetString(ClipName, SoundInfo);
                    if (SoundInfo == es_NoFx) {
                        break;
                    }
                }

                // A value with no comma and no space is a single file. Anything else is a weighted
                // list parsed by CRandomSound.
                if (SoundInfo.IndexOf(',') < 0 && SoundInfo.IndexOf(' ') < 0) {
                    AudioClip Clip = LoadClip(SoundInfo);
                    if (Clip != null)
                        RandSnd = new CRandomSound(Clip);
                } else {
                    RandSnd = new CRandomSound(SoundInfo);
                }

                int s = 0;
                while (RandSnd == null && Sec != null) {
                    string Redir = Sec.GetString("Redir", null);
                    if (Redir == null)
                        break; // nothing found, leaving on empty sound
                    // The counter stops the chain with an error on its tenth hop, so at most nine
                    // redirections are followed.
                    if (++s == 10) { // Caution recursion
                        Debug.LogError(string.Format("Too much recursion to get AudioClip '{0}' (/{1}/{2}) ; Max = {3}",
                            SoundInfo, oObjName, ClipName, s));
                        break;
                    }

                    Sec = m_Ini.FindSection(Redir, false);
                    SoundInfo = Redir + ClipName;
                    if (Sec != null) {
                        SoundInfo = Sec.GetString(ClipName, SoundInfo);
                        if (SoundInfo == es_NoFx) {
                            break;
                        }
                    }

                    if (SoundInfo.IndexOf(',') < 0 && SoundInfo.IndexOf(' ') < 0) {
                        AudioClip Clip = LoadClip(SoundInfo);
                        if (Clip != null)
                            RandSnd = new CRandomSound(Clip);
                    } else {
                        RandSnd = new CRandomSound(SoundInfo);
                    }
                }
                // This retries the whole lookup once, with the family as the object name. The
                // family is cleared so the retry cannot repeat.
                if (RandSnd == null && ObjFamily != null) {
                    ObjName = ObjFamily;
                    ObjFamily = null;
                    continue;
                }
                break;
            }

            if (RandSnd == null && SoundInfo != es_NoFx
                && !CToo.EndsWith(ClipName, "Stop") && ClipName != "Dot" && ClipName != "DotEnd")
                    Debug.LogWarningFormat("Can't find AudioClip '{0}' (/{1}/{2})",
                        SoundInfo, oObjName, ClipName);
            // The result, null included, is cached under the name originally asked for, even when
            // it was found through a redirection or the family.
            List[ClipName] = RandSnd;
        }

        return RandSnd;
    }

    /// <summary>
    /// Used by Load. A variant is picked at random and its volume factor is discarded.
    /// </summary>
    public static AudioClip GetClip(string ObjName, string ClipName, string ObjFamily) {
        CRandomSound RandSnd = GetRandomSound(ObjName, ClipName, ObjFamily);
        float Volume = 1.0f;
        int Index;
        return RandSnd != null ? RandSnd.GetClip(ref Volume, out Index) : null;
    }

    public static readonly string[] m_ClipExtension = new string[] { ".ogg", };
    public static readonly AudioType[] m_ClipType = new AudioType[] { AudioType.OGGVORBIS };

    /// <summary>
    /// LoadClip sets this when it loads from disk, and the clip overload of Play hands it to the
    /// chosen channel.
    /// </summary>
    public static WWW m_WwwLoader;

    /// <summary>
    /// Music is looked up under m_MusicPath and effects under "Sounds/". The search tries each mod
    /// path in list order, then the base path. '#' is escaped as %23 because it would start a URL
    /// fragment. The final fallback is Resources.Load with the same relative name.
    /// </summary>
    public static AudioClip LoadClip(string Name, bool Music = false) {
        if (Music)
            Name = m_MusicPath + Name;
        else
            Name = "Sounds/" + Name;
        CModPath Mod = CTooFile.m_ModPath != null ? CTooFile.m_ModPath.m_First as CModPath : null;
        while (true) {
            string Base = Mod != null ? Mod.m_Path : CTooFile.GetBasePath();
            string UrlPath = Base + Name.Replace("#", "%23");
            Base += Name;
            for (int i = 0; i < m_ClipExtension.Length; ++i) {
                string Path = Base + m_ClipExtension[i];
                if (CTooFile.Exist(Path, false)) {
                    m_WwwLoader = new WWW("file:///" + UrlPath + m_ClipExtension[i]);
                    // The arguments ask for a 3D clip, and streaming is requested only for music.
                    AudioClip Clip = m_WwwLoader.GetAudioClip(true, Music);
                    if (Clip.loadState != AudioDataLoadState.Failed) {
                        // The full path becomes the clip name; Save stores it and Load reloads it
                        // by its file name without the extension.
                        Clip.name = Path;
                        return Clip;
                    }
                    Debug.LogWarningFormat("Could find {0} but couldn't load it!", Path);
                }
            }
            if (Mod == null)
                break;
            Mod = Mod.m_Next as CModPath;
        }
        return Resources.Load(Name) as AudioClip; // Final case for streaming
    }

    public static void Pause(bool Pausing) {
        int n = m_NbFxChannel;
        if (m_ExtraChannel != null)
            n += m_ExtraChannel.Length;
        for (int i = 0; i < n; ++i) {
            CChannel Ch = i < m_NbFxChannel ? m_Channel[i] : m_ExtraChannel[i - m_NbFxChannel];
            // Channels with no clip or that cannot be paused are skipped in both directions.
            if (Ch.m_AudioSource.clip == null || !Ch.m_CanPause)
                continue;
            if (Pausing) {
                // On pausing, a channel that is not playing loses its clip, so it becomes idle. A
                // playing one is flagged m_Paused so that IsBusy keeps it reserved.
                if (!Ch.m_AudioSource.isPlaying)
                    Ch.m_AudioSource.clip = null;
                else {
                    Ch.m_AudioSource.Pause();
                    Ch.m_Paused = true;
                }
            } else {
                Ch.m_AudioSource.UnPause();
                Ch.m_Paused = false;
            }
        }
    }

    public class CChannel {
        public GameObject m_AudioSourceObj;
        public string m_ObjName;
        public string m_ClipName;
        public string m_ObjFamily;
        public CBoundObj m_BoundToObj;

        public bool m_CanPause;
        public bool m_Paused;
        public bool m_Unique;
        public AudioSource m_AudioSource;
        public WWW m_WwwLoader;

        /// <summary>
        /// A channel counts as busy while it is paused, playing, has a clip still loading, or has a
        /// pending loader, so one that is waiting to start is not handed out again.
        /// </summary>
        public bool IsBusy() {
            return m_Paused || m_AudioSource.isPlaying || (m_AudioSource.clip != null && m_AudioSource.clip.loadState == AudioDataLoadState.Loading) || m_WwwLoader != null;
        }

        public void Stop() {
            m_AudioSource.Stop();
            m_Paused = false;
        }

        public void Play(bool CanPause = true) {
            if (m_AudioSource.clip == null)
                return;

            // Streaming clips play immediately. Other clips that are still loading or unloaded are
            // deferred to PlayOnceLoaded.
            if (m_AudioSource.clip.loadType != AudioClipLoadType.Streaming) {
                if (m_WwwLoader != null || m_AudioSource.clip.loadState == AudioDataLoadState.Loading || m_AudioSource.clip.loadState == AudioDataLoadState.Unloaded) {
                    CToo.StartCoroutine(PlayOnceLoaded(CanPause));
                    return;
                }
            }

            m_AudioSource.Play();
            m_Paused = false;
        }

        /// <summary>
        /// Waits at least one frame, then until the loader finishes, then until the clip is Loaded
        /// or Failed. It drops the loader and calls Play again, which then plays directly.
        /// </summary>
        public IEnumerator PlayOnceLoaded(bool CanPause) {
            do {
                do {
                    yield return null;
                } while (m_WwwLoader != null && !m_WwwLoader.isDone);
            } while (m_AudioSource.clip.loadState != AudioDataLoadState.Loaded && m_AudioSource.clip.loadState != AudioDataLoadState.Failed);
            if (m_WwwLoader != null)
                m_WwwLoader = null;
            Play(CanPause);
        }
    }

    public class CRandomSound {
        public CRandomClip[] m_Clip;

        readonly int m_TotalWeight;
        const int es_BaseWeight = 1000;

        /// <summary>
        /// The format is comma-separated entries of "name [volume|.] [weight]", where "." keeps
        /// volume 1 and the weight is multiplied by 1000 with a minimum of 1. For example, "Step1,
        /// Step2 0.5 2" gives weights of 1000 and 2000, with a total of 3000.
        /// </summary>
        public CRandomSound(string List) {
            string[] List2 = CToo.GetToken(List, ',');
            m_Clip = new CRandomClip[List2.Length];
            for (int i = 0; i < List2.Length; ++i) {
                string[] List3 = CToo.GetToken(List2[i], ' ');
                m_Clip[i] = new CRandomClip() {
                    m_Name = List3[0], m_Weight = es_BaseWeight, m_Volume = 1.0f
                };
                if (List3.Length > 1) {
                    if (List3[1] != "." && !CMath.ParseFloat(List3[1], out m_Clip[i].m_Volume))
                        Debug.LogWarningFormat("'{0}' isn't a number in '{1}'", List3[1], List);
                    if (List3.Length > 2) {
                        float f;
                        if (CMath.ParseFloat(List3[2], out f))
                            m_Clip[i].m_Weight = (int) Mathf.Max(1, f * es_BaseWeight);
                        else
                            Debug.LogWarningFormat("'{0}' isn't a number in '{1}'", List3[2], List);
                    }
                }
                m_TotalWeight += m_Clip[i].m_Weight;
            }
        }

        /// <summary>
        /// This leaves the weights at 0, which is harmless because GetClip returns the only entry
        /// without using them.
        /// </summary>
        public CRandomSound(AudioClip SingleClip) {
            m_Clip = new CRandomClip[1];
            m_Clip[0] = new CRandomClip() { m_Clip = SingleClip, m_Volume = 1.0f };
        }

        public AudioClip GetClip(ref float Volume, out int Index) {
            if (m_Clip.Length == 1) {
                Index = 0;
                return m_Clip[0].GetClip(ref Volume);
            }

            // The loop subtracts weights until r fits. For example, with weights 1000 and 2000 and
            // r 1500, it leaves 500 at index 1.
            float r = CToo.GetRand(m_TotalWeight);
            int i = 0;
            for (; r > m_Clip[i].m_Weight; ++i)
                r -= m_Clip[i].m_Weight;
            Index = i;
            return m_Clip[i].GetClip(ref Volume);
        }

        public AudioClip GetClipByIndex(int Index, ref float Volume) {
            // The index is clamped to the last entry, so a saved index of 5 on a three-clip list
            // picks index 2.
            return m_Clip[Mathf.Min(Index, m_Clip.Length - 1)].GetClip(ref Volume);
        }

        public class CRandomClip {
            public string m_Name;
            public int m_Weight;
            public float m_Volume;
            public AudioClip m_Clip;

            /// <summary>
            /// The clip is loaded from Sounds/ on first use and cached afterwards. Its volume
            /// factor multiplies into the caller's volume.
            /// </summary>
            public AudioClip GetClip(ref float Volume) {
                if (m_Clip == null) {
                    m_Clip = LoadClip(m_Name);
                }
                Volume *= m_Volume;
                return m_Clip;
            }
        };
    }
};
