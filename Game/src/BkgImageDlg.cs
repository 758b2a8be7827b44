/*
 * On start, shows a random sprite from bkgs on the ImageBG child's Image; an empty array changes
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class BkgImageDlg : MonoBehaviour {

    public Sprite[] bkgs;
    
	// Use this for initialization
	void Start () {
        if (bkgs.Length <= 0)
        {
            return;
        }
        int i = Random.Range(0, bkgs.Length);
        Transform trans = transform.Find("ImageBG");
        trans.GetComponent<Image>().sprite = bkgs[i];
    }

}
