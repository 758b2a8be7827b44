// Stand-in for Unity's UI package (UnityEngine.UI): the components keep their values (Text,
// Image, Button, Toggle, Dropdown, CanvasScaler, GridLayoutGroup); nothing is laid out or drawn,
// and GraphicRaycaster hits nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public Sprite image;
        }

        public Text captionText;
        public Image captionImage;
        public int value;
        public List<OptionData> options = new List<OptionData>();

        /// <summary>The list's blocker; this host opens no list, so only subclasses call these.</summary>
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            GameObject blocker = new GameObject("Blocker");
            if (rootCanvas != null) blocker.transform.SetParent(rootCanvas.transform, false);
            return blocker;
        }
        protected virtual void DestroyBlocker(GameObject blocker) { Destroy(blocker); }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>Nothing is drawn, so nothing is hit.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public int constraintCount = 2;
    }
}
