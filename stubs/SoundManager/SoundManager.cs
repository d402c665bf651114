// Stand-in for the sound manager asset's static SoundManager API: keeps the music and effect
// volumes and plays clips on AudioSources of a hidden object kept across loads.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>Whether an effect lowers the music while it plays.</summary>
public enum SoundDuckingSetting { DoNotDuck }

public static class SoundManager
{
    static float _musicVolume = 1f, _sfxVolume = 1f;
    static GameObject _host;
    static AudioSource _music;
    static readonly Dictionary<string, AudioSource> _capped = new Dictionary<string, AudioSource>();

    static SoundManager()
    {
        Engine.OnReset += () =>
        {
            _musicVolume = _sfxVolume = 1f;
            _host = null;
            _music = null;
            _capped.Clear();
        };
    }

    static GameObject Host
    {
        get
        {
            if (!_host)
            {
                _host = new GameObject("SoundManager") { hideFlags = HideFlags.HideAndDontSave };
                Object.DontDestroyOnLoad(_host);
            }
            return _host;
        }
    }

    /// <summary>The clip registered under that Resources path, else a one-second clip of that name.</summary>
    public static AudioClip Load(string clipName) =>
        Resources.Load<AudioClip>(clipName) ?? AudioClip.Create(clipName, 44100, 1, 44100, false);

    /// <summary>Plays an effect on a new source that is removed once the clip has played; volume
    /// and pitch float.MaxValue mean the defaults. Callers pass no delay, end callback nor ducking.</summary>
    public static AudioSource PlaySFX(AudioClip clip, bool looping = false, float delay = 0f, float volume = float.MaxValue,
        float pitch = float.MaxValue, Vector3 location = default(Vector3), Action runOnEndFunction = null,
        SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        if (clip == null) return null;
        AudioSource source = Host.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = looping;
        source.volume = (volume == float.MaxValue ? 1f : volume) * _sfxVolume;
        source.pitch = pitch == float.MaxValue ? 1f : pitch;
        source.Play();
        if (!looping) Object.Destroy(source, clip.length);
        return source;
    }

    /// <summary>Plays the named effect unless the one last played under cappedID is still playing
    /// (then that source is returned).</summary>
    public static AudioSource PlayCappedSFX(string clipName, string cappedID, float volume, float pitch, Vector3 location)
    {
        if (_capped.TryGetValue(cappedID, out AudioSource playing) && playing && playing.isPlaying) return playing;
        return _capped[cappedID] = PlaySFX(Load(clipName), false, 0f, volume, pitch, location);
    }

    /// <summary>Plays the named music in place of the current one.</summary>
    public static void PlayConnection(string connectionName, bool loop = true, float delay = 0f)
    {
        if (!_music) _music = Host.AddComponent<AudioSource>();
        _music.Stop();
        _music.clip = Load(connectionName);
        _music.loop = loop;
        _music.volume = _musicVolume;
        _music.Play();
    }

    public static void SetVolumeMusic(float volume)
    {
        _musicVolume = volume;
        if (_music) _music.volume = volume;
    }

    public static void SetVolumeSFX(float volume) => _sfxVolume = volume;

    public static float GetVolumeMusic() => _musicVolume;

    public static float GetVolumeSFX() => _sfxVolume;
}
