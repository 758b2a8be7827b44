using UnityEngine;
using UnityEngine.UI;

public class CommonFunc
{
    // 1125x2436 in either orientation
    public static bool IsiPhoneX
    {
        get
        {
            return Mathf.Min(Screen.width, Screen.height) == 1125 && Mathf.Max(Screen.width, Screen.height) == 2436;
        }
    }

    /// <summary>
    /// Shows a message on the Canvas for time seconds (2 when time is 0).
    /// </summary>
    public static void ShowMessage(string msg, float time = 2.0f)
    {
        Debug.Log(msg);
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas == null)
        {
            return;
        }
        GameObject obj = new GameObject("MessageTip");
        obj.transform.SetParent(canvas.transform, false);
        obj.AddComponent<Text>().text = msg;
        Object.Destroy(obj, time > 0 ? time : 2.0f);
    }
}
