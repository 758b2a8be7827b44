using UnityEngine;

/// <summary>
/// The UI root: its main panel and the layer pop-up windows are put on.
/// </summary>
public class UIRootManager : MonoBehaviour
{
    public static UIRootManager Instance { get; private set; }

    public Transform transMainPanel;
    public Transform transPopWindow;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
