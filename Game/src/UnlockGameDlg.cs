/*
 * Popup that offers to unlock a game for gold or diamonds. CreatUnlockDlg instantiates the prefab
 * and fills the price labels. For each currency it shows either a discount button or a plain-price
 * button. It then stores the callbacks and parents the dialog to the popup layer. Each purchase
 * click runs its callback, if one is set, and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockGameDlg : MonoBehaviour
{
    public Text textlebal;

    //折扣钻石价格
    public Text stoneDiscountPrice;

    //折扣
    public Text stoneDiscount;

    //钻石按钮原价
    public Text stoneButtonOriginPrice;

    //钻石原价
    public Text stoneOriginPrice;

    //折扣金币价格
    public Text goldDiscountPrice;

    //折扣
    public Text goldDiscount;

    //金币按钮原价
    public Text goldButtonOriginPrice;

    //金币原价
    public Text goldOriginPrice;

    //钻石
    public GameObject stoneButton;

    //金币
    public GameObject goldButton;

    //钻石
    public GameObject stoneOriginButton;

    //金币
    public GameObject goldOriginButton;

    public event StoneAction StoneActions;

    public event GoldAction GoldActions;

    public void OnClick_Stone()
    {
        if (StoneActions != null)
        {
            StoneActions();
        }

        Destroy(gameObject);
    }

    public void OnClick_Gold()
    {
        if (GoldActions != null)
        {
            GoldActions();
        }    

        Destroy(gameObject);
    }

    public void OnClick_Cancel()
    {
        Destroy(gameObject);
    }

    public delegate void StoneAction();

    public delegate void GoldAction();

    /// <summary>
    /// A discount counts only when it is in [0, 1). The discounted price is floored, so goldprice
    /// 99 with golddiscount 0.85 shows 84. The discount label shows the discount times 10 with one
    /// decimal, here 8.5. Any other value, such as 1 or -1, shows only the original price.
    /// </summary>
    internal static void CreatUnlockDlg(GameObject prefab, GameUnlockCostData data, GoldAction goldActionCallback,
        StoneAction stoneActionCallback)
    {
        var obj = Instantiate(prefab);
        obj.name = "UnlockGameDlg";
        var dlg = obj.GetComponent<UnlockGameDlg>();
        if (!string.IsNullOrEmpty(data.discountcontent))
        {
            Debug.Log("data.discountcontent" + data.discountcontent);
            dlg.textlebal.text = data.discountcontent;
        }
        
        if (data.golddiscount >= 0 && data.golddiscount <1)
        {
            dlg.goldButton.SetActive(true);
            dlg.goldOriginButton.SetActive(false);
            dlg.goldDiscountPrice.text = System.Math.Floor( data.goldprice * (decimal) data.golddiscount).ToString();
            dlg.goldButtonOriginPrice.text = data.goldprice.ToString();
            dlg.goldDiscount.text = string.Format("{0}折", (data.golddiscount * 10).ToString("0.0"));
        }
        else
        {
            dlg.goldButton.SetActive(false);
            dlg.goldOriginButton.SetActive(true);
            dlg.goldOriginPrice.text =  data.goldprice.ToString();
        }

        if (data.stonediscount >= 0 && data.stonediscount <1 )
        {
            dlg.stoneButton.SetActive(true);
            dlg.stoneOriginButton.SetActive(false);
            dlg.stoneDiscountPrice.text = System.Math.Floor( data.stoneprice * (decimal) data.stonediscount).ToString();
            dlg.stoneButtonOriginPrice.text =  data.stoneprice.ToString();
            dlg.stoneDiscount.text = string.Format("{0}折", (data.stonediscount * 10).ToString("0.0"));
        }
        else
        {
            dlg.stoneButton.SetActive(false);
            dlg.stoneOriginButton.SetActive(true);
            dlg.stoneOriginPrice.text =    data.stoneprice.ToString();
        }

        // Assigning the events replaces any handlers already attached. With null callbacks, the
        // buttons only close the dialog.
        dlg.StoneActions = stoneActionCallback;
        dlg.GoldActions = goldActionCallback;
        // Passing false keeps the prefab's local layout instead of preserving its world position.
        obj.transform.SetParent(UIRootManager.Instance.transPopWindow, false);
    }
}
