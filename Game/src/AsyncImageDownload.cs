using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads a head image from its URL and puts it on an Image; an empty URL leaves the image as it is.
/// </summary>
public class AsyncImageDownload : MonoBehaviour
{
    public void SetAsyncImage(string url, Image image)
    {
        if (string.IsNullOrEmpty(url) || image == null)
        {
            return;
        }
        StartCoroutine(DownloadImage(url, image));
    }

    public void SetAsyncCircleImage(string url, CircleImage image)
    {
        SetAsyncImage(url, image);
    }

    IEnumerator DownloadImage(string url, Image image)
    {
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error) && image != null)
        {
            Texture2D tex = www.texture;
            image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
