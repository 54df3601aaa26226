// Stand-in for Unity's UI: RectTransform with the plain anchor layout, canvases, UnityEngine.UI,
// UnityEngine.Events and TextMeshPro. Nothing is drawn; a click is onClick.Invoke().
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    /// <summary>
    /// The rect follows the parent's rect through anchors, pivot, sizeDelta and anchoredPosition.
    /// A root rect (a root canvas) takes its own localPosition and sizeDelta, in screen pixels.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
        }

        public Rect rect
        {
            get
            {
                RectTransform owner = parent as RectTransform;
                Vector2 size = sizeDelta;
                if (owner != null)
                {
                    Rect outer = owner.rect;
                    size = size + Vector2.Scale(anchorMax - anchorMin, new Vector2(outer.width, outer.height));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                RectTransform owner = parent as RectTransform;
                if (owner == null) return base.localPosition;
                Rect outer = owner.rect;
                Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return new Vector2(outer.x + anchor.x * outer.width, outer.y + anchor.y * outer.height) + anchoredPosition;
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // Corners are the rect offset from position alone, with rotation and scale ignored;
            // Unity passes them through the full local-to-world transform.
            Rect r = rect;
            Vector3 p = position;
            corners[0] = p + new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = p + new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = p + new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = p + new Vector3(r.xMax, r.yMin, 0f);
        }
    }

    public class Camera : Component { }

    public class Canvas : Component
    {
        public bool overrideSorting;
        public int sortingOrder;
        public RenderMode renderMode;
        public Camera worldCamera;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas above = t.GetComponent<Canvas>();
                    if (above != null) root = above;
                }
                return root;
            }
        }

        /// <summary>
        /// The body is empty because rect and localPosition are worked out afresh on each read
        /// here, whereas Unity's call brings every canvas's content up to date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Overlay canvases only: world and screen points are the same pixels.</summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return worldPoint; }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Always returns true and only subtracts the rect's position, ignoring rotation and
            // scale; Unity maps the point into the rect's local space and returns false when the
            // point cannot be projected onto the rect's plane.
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic { }

    public struct Navigation
    {
        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;

        public enum Mode { None, Explicit }
    }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
        public bool useGraphicAlpha;
    }

    /// <summary>The normalized position scrolls the content: 1 shows its top, 0 its bottom.</summary>
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform viewport;
        public RectTransform content;
        public bool horizontal, vertical, inertia;
        public MovementType movementType;
        public float scrollSensitivity;
        private float normalized = 1f;

        public enum MovementType { Clamped }

        public float verticalNormalizedPosition
        {
            get { return normalized; }
            set
            {
                normalized = value;
                float hidden = Mathf.Max(0f, content.rect.height - viewport.rect.height);
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * hidden);
            }
        }

        public void StopMovement() { }
    }

    public class RectMask2D : MonoBehaviour { }

    public class GraphicRaycaster : MonoBehaviour { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { MidlineLeft, MidlineRight }
    public enum TextOverflowModes { Ellipsis }
    public enum FontStyles { Normal }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public float fontSizeMin, fontSizeMax;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public TextOverflowModes overflowMode;

        /// <summary>A plain estimate: half an em a character, one line high.</summary>
        public Vector2 GetPreferredValues(string value) { return new Vector2(value.Length * fontSize * 0.5f, fontSize * 1.2f); }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
