/*
 * Shows a short score toast. ShowScore sets the flag sprite from the colour and a line of text
 * naming the scoring area. It then slides the panel to local x 0 while fading it in, holds it, and
 * calls OnComplete, which moves it back to the x recorded in Awake and hides it. Each new
 * ShowScore kills any running sequence first, so calls made in quick succession restart the
 * animation rather than stacking.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 获得分数面板
/// </summary>
public class GainScoreDlg : MonoBehaviour
{
    //各种颜色的旗子
    public Sprite[] spriteFlag;
    /// <summary>
    /// Local x captured in Awake; OnComplete restores it so every slide-in starts from the same
    /// place.
    /// </summary>
    private float originX;

    //动画
    private Sequence seq;

	void Awake () {
        originX = transform.localPosition.x;
	}

    //显示-立即显示
    public void ShowScore(FlagColor fc, int flagPosType, int num, int score)
    {
        //更新图片，旗子颜色
        Transform imgFlagTrans = transform.Find("ImageFlag");
        Image img = imgFlagTrans.GetComponent<Image>();

        // The enum value indexes spriteFlag; out-of-range values keep the previous sprite.
        int flagIndex = (int)fc;
        if (flagIndex >= 0 && flagIndex < spriteFlag.Length)
        {
            img.sprite = spriteFlag[flagIndex];
        }
        //更新文字，分数
        Transform textTrans = transform.Find("TextScore");
        Text txt = textTrans.GetComponent<Text>();
        //1=temple 2=field 3=road 4=city
        switch (flagPosType)
        {
            case (int)FlagPosType.Temple:
                txt.text = string.Format("寺庙：+{0}分", score);
                break;
            case (int)FlagPosType.Grass:
                txt.text = string.Format("土地：+{0}分", score);
                break;
            case (int)FlagPosType.Road:
                txt.text = string.Format("道路：+{0}分", score);
                break;
            case (int)FlagPosType.City:
                txt.text = string.Format("城堡：+{0}分", score);
                break;
            // Unknown area types leave the previous text in place.
            default:
                break;
        }
        
        //更新Alpha = 0
        CanvasGroup cg = transform.GetComponent<CanvasGroup>();
        cg.alpha = 0.0f;

        if (seq != null)
        {
            seq.Kill();
        }

        //动画：移入并淡入，停留后隐藏
        float staySec = 1.3f;
        // The 0.3s move with overshoot and the 0.3s fade run together, then the 1.3s pause, then
        // the callback, about 1.6s in all.
        seq = DOTween.Sequence();
        seq.Append(transform.DOLocalMoveX(0.0f, 0.3f).SetEase(Ease.OutBack));
        seq.Join(cg.DOFade(1.0f, 0.3f));
        seq.AppendInterval(staySec);
        seq.AppendCallback(OnComplete);
    }

    private void OnComplete()
    {
        transform.localPosition = new Vector3(originX, transform.localPosition.y, transform.localPosition.z);
        //隐藏面板
        CanvasGroup cg = transform.GetComponent<CanvasGroup>();
        cg.alpha = 0.0f;

    }
}
