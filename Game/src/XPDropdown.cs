/*
 * Dropdown that darkens the main panel behind its open list and swaps the caption arrow sprite.
 * Unity's Dropdown calls CreateBlocker when the list opens and DestroyBlocker when it closes. The
 * overrides therefore add and remove a translucent maskImage at those moments. They take the arrow
 * sprites from the XPDropdownArrow component on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class XPDropdown : Dropdown
{
    // 创建遮罩
    protected override GameObject CreateBlocker(Canvas rootCanvas)
    {
        CreatMask();
        captionImage.sprite = gameObject.GetComponent<XPDropdownArrow>().blue_arrow_up;
        return base.CreateBlocker(rootCanvas);
    }

    // 删除遮罩
    protected override void DestroyBlocker(GameObject blocker)
    {
        DestroyMask();
        base.DestroyBlocker(blocker);

        // When closed, the dropdown shows the gray arrow on the first option and the blue arrow on
        // any other.
        if (this.value == 0)
        {
            captionImage.sprite = gameObject.GetComponent<XPDropdownArrow>().gray_arrow_down;
        }
        else
        {
            captionImage.sprite = gameObject.GetComponent<XPDropdownArrow>().blue_arrow_down;
        }
    }

    // 创建背景框
    private void CreatMask()
    {
        // At most one maskImage exists under the main panel at a time.
        if (UIRootManager.Instance.transMainPanel.Find("maskImage"))
        {
            return;
        }
        GameObject maskObj = new GameObject("maskImage", typeof(Image));

        Transform rootTransform = UIRootManager.Instance.transMainPanel;
        maskObj.transform.SetParent(rootTransform);
        maskObj.transform.SetAsLastSibling();
        maskObj.transform.localScale = Vector3.one;
        maskObj.GetComponent<Image>().color = new Color(0, 0, 0, 0.4f);
        RectTransform rectTransform = maskObj.GetComponent<RectTransform>();
        // Anchored along the bottom edge, so offsetMax.y below sets the mask's height measured
        // from the bottom.
        rectTransform.pivot = Vector3.zero;
        rectTransform.anchorMax = Vector2.right;
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        Transform filterGroup = rootTransform.Find("UpPanel/Encyclopedia/FilterGroup");
        float fMatchWidthOrHeight = transform.root.GetComponent<CanvasScaler>().matchWidthOrHeight;
        float fOriginYpos = 0;
        // FilterGroup's world y is converted to reference units along the matched axis. For
        // example, y 1000 on a 1500 pixel wide screen with width matching gives 500. Other match
        // values log an error and keep 0.
        if (fMatchWidthOrHeight == 0)
        {
            fOriginYpos = (filterGroup.position.y * 750) / Screen.width;
        }
        else if (fMatchWidthOrHeight == 1)
        {
            fOriginYpos = (filterGroup.position.y * 1334) / Screen.height;
        }
        else
        {
            Debug.LogError("undefined canvas scaler match mode");
        }

        // The mask stops one FilterGroup height below that point.
        var gap = fOriginYpos - filterGroup.GetComponent<RectTransform>().rect.height;
        rectTransform.offsetMax = new Vector2(0, gap);
    }

    // 删除背景框
    private void DestroyMask()
    {
        Transform mask = UIRootManager.Instance.transMainPanel.Find("maskImage");
        if (mask)
        {
            Destroy(mask.gameObject);
        }
    }
}
