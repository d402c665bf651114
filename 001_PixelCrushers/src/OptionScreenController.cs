/*
 * Options screen for music and sound-effect volume. The sliders start from SoundManager's current
 * levels. Each change is applied to SoundManager and stored in PlayerPrefs. DefaultSoundsVolume
 * reads those stored values back, using 0.7 when nothing is saved.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class OptionScreenController : BaseController
{
    public Slider SliderMusicVolume;
    public Slider SliderSfxVolume;
    bool _skipFirst = true;

    void Start()
    {
        _skipFirst = true;
        ScreenGroup.DOFadeExtended(1f, 0.5f);
        SliderMusicVolume.value = GetVolume("MusicVolume");
        SliderSfxVolume.value = GetVolume("SfxVolume");
    }

    public void Back()
    {
        GoToNextScreen("MainScreen");
    }

    public void SetMusicVolume(float volume)
    {
        SetVolume("MusicVolume", volume);
    }

    public void SetSfxVolume(float volume)
    {

        // The first SFX change after Start plays no sample. Later changes play the run sound so
        // the new level can be heard.
        if(_skipFirst)
        {
            _skipFirst = false;
        }
        else
        {
            SoundManager.PlayCappedSFX("RunGrass", "Run", float.MaxValue, float.MaxValue, Vector3.zero);
        }

        SetVolume("SfxVolume", volume);
    }

    public void SetVolume(string name, float volume)
    {
        // Any name other than MusicVolume is treated as the SFX volume.
        if (name == "MusicVolume")
            SoundManager.SetVolumeMusic(volume);
        else
            SoundManager.SetVolumeSFX(volume);

        PlayerPrefs.SetFloat(name, volume);
    }

    public float GetVolume(string name)
    {
        if (name == "MusicVolume")
            return SoundManager.GetVolumeMusic();
        return SoundManager.GetVolumeSFX();
    }

    public static void DefaultSoundsVolume()
    {
        SoundManager.SetVolumeSFX(PlayerPrefs.GetFloat("SfxVolume", 0.7f));
        SoundManager.SetVolumeMusic(PlayerPrefs.GetFloat("MusicVolume", 0.7f));
    }
}
