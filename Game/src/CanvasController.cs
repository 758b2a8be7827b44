/*
 * Static UI helpers: one destroys a GameObject at once, skipping null, and the other pauses or
 * resumes background music from the user's music switch.
 */
using UnityEngine;

public class CanvasController
{
    public static void DestoryObjImmediate(GameObject obj)
    {
        if (obj != null)
        {
            Object.DestroyImmediate(obj);
        }
    }

    //按用户的音乐开关恢复背景音乐
    public static void ResetAudioSettings()
    {
        // With no AudioManager present, the music is left unchanged.
        if (AudioManager.Instance == null)
        {
            return;
        }
        if (NetManager.Instance().userData.musicSwitcher)
        {
            AudioManager.Instance.UnPauseBackgroundMusic();
        }
        else
        {
            AudioManager.Instance.PauseBackgroundMusic();
        }
    }
}
