/*
 * Plays sound effects and background music through two serialized AudioSource components. It is
 * reached through a static Instance that is set in Awake and cleared in OnDestroy, so Instance is
 * null before the object wakes and after it is destroyed. Effects and music are each gated by a
 * switch in NetManager's user data.
 */
using UnityEngine;
using System;

public class AudioManager : MonoBehaviour {

    private static AudioManager instance = null;
    [SerializeField]
    private AudioSource efxSource;
    [SerializeField]
    private AudioSource musicSource;
    public float lowPitchRange = 0.95f;
    public float highPitchRange = 1.05f;

    public AudioClip btn_click;
    public AudioClip put_tile;
    public AudioClip put_flag;
    public AudioClip game_lose;
    public AudioClip game_win;
    public AudioClip game_start;
    public AudioClip your_round;
    public AudioClip conut_down;
    public AudioClip settle_account;
    public AudioClip bg_music_game;

    /// <summary>
    /// Starts as unknow, so the first PlayBackgroundMusic request is never skipped as a repeat.
    /// </summary>
    private BgAudioType playingBgAudioType = BgAudioType.unknow;
    public static AudioManager Instance
    {
        get { return instance; }
    }

     void Awake()
    {
        instance = this;        
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void PlaySingle(AudioClip clip)
    {
        efxSource.clip = clip;
        efxSource.Play();
    }

    /// <summary>
    /// PlayOneShot lets overlapping effects sound together instead of cutting off the one already
    /// playing.
    /// </summary>
    public void PlayEfxSound(AudioType soundType)
    {
        switch (soundType)
        {
            case AudioType.btn_click:
                efxSource.clip = btn_click;
                break;
            case AudioType.put_tile:
                efxSource.clip = put_tile;
                break;
            case AudioType.put_flag:
                efxSource.clip = put_flag;
                break;
            case AudioType.game_lose:
                efxSource.clip = game_lose;
                break;
            case AudioType.game_win:
                efxSource.clip = game_win;
                break;
            case AudioType.game_start:
                efxSource.clip = game_start;
                break;
            case AudioType.your_round:
                efxSource.clip = your_round;
                break;
            case AudioType.count_down:
                efxSource.clip = conut_down;
                break;
            case AudioType.settle_account:
                efxSource.clip = settle_account;
                break;
        }
        if (NetManager.Instance().userData.audioSwitcher)
        {
            if (efxSource.clip != null)
            {
                efxSource.PlayOneShot(efxSource.clip, 1f);
            }
        }    
    }

    /// <summary>
    /// Returns early when music is switched off or the requested type is already the current one.
    /// Otherwise it stops the current music and starts the new music after a 2 second delay. The
    /// hall case sets no clip, so musicSource plays whatever clip it already holds.
    /// </summary>
    public void PlayBackgroundMusic(BgAudioType bgAudioType)
    {
        if (NetManager.Instance().userData.musicSwitcher == false)
        {
            return;
        }

        if (bgAudioType == playingBgAudioType)
        {
            return;
        }

        if (musicSource.isPlaying)
        {
            musicSource.Stop();
        }

        switch (bgAudioType)
        {
            case BgAudioType.hall:
                playingBgAudioType = BgAudioType.hall;
                break;
            case BgAudioType.game:
                musicSource.clip = bg_music_game;
                playingBgAudioType = BgAudioType.game;
                break;
        }
        musicSource.PlayDelayed(2f);
    }

    public void StopBackgroundMusic()
    {
        // The type is cleared even while the music is paused, so the same music can be asked for
        // again.
        playingBgAudioType = BgAudioType.unknow;
        if (musicSource.isPlaying)
        {
            musicSource.Stop();    
        }
    }
    /// <summary>
    /// The integer Random.Range excludes clips.Length, so every clip can be picked. The float one
    /// includes both ends, for example a pitch between 0.95 and 1.05. The pitch stays on efxSource
    /// for later effects.
    /// </summary>
    public void RandomizeSfx(params AudioClip[] clips)
    {
        int randomIndex = UnityEngine.Random.Range(0, clips.Length);
        float randomPitch = UnityEngine.Random.Range(lowPitchRange, highPitchRange);

        efxSource.pitch = randomPitch;
        efxSource.clip = clips[randomIndex];
        efxSource.Play();
    }

    public void PauseBackgroundMusic()
    {
        if (musicSource.isPlaying)
        {
            musicSource.Pause();
        }
    }

    /// <summary>
    /// Calls UnPause only when the source is not playing, so music that is already playing is left
    /// alone.
    /// </summary>
    public void UnPauseBackgroundMusic()
    {
        if (!musicSource.isPlaying)
        {
            musicSource.UnPause();
        }
    }

}
