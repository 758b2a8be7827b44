/*
 * Holds the three arrow sprites that XPDropdown sets on its caption.
 */
using UnityEngine;
using UnityEngine.UI;

public class XPDropdownArrow : MonoBehaviour {
    public Sprite gray_arrow_down;
    public Sprite blue_arrow_down;
    public Sprite blue_arrow_up;
}
