using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shown when a game cannot start; confirming goes back to the hall.
/// </summary>
public class StartGameFailDlg : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Onclick_Confirm()
    {
        SceneManager.LoadScene("Hall");
    }
}
