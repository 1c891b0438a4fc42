// Stand-in for the Unity engine: UnityEvent, the uGUI components src/ uses, the event system, Canvas
// and RectTransformUtility. Nothing is drawn; the components keep their values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }

        /// <summary>Calls each listener; one that throws is logged, as the engine does, and the rest still run.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray())
            {
                try
                {
                    listener();
                }
                catch (Exception e)
                {
                    Host.LogError(e.ToString());
                }
            }
        }
    }

    public abstract class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        /// <summary>
        /// Unlike Unity's UnityEvent&lt;T0&gt;, which has Invoke(T0) to call each listener with the
        /// argument, this stub has no Invoke, so these listeners are never called.
        /// </summary>
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public class EventSystem : UIBehaviour
    {
        [NonSerialized] GameObject _selected;

        /// <summary>The event system that was enabled first and is still enabled.</summary>
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get { return _selected; } }

        /// <summary>
        /// Both overloads only store the object here. Unity's EventSystem also sends deselect and
        /// select events to the old and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { _selected = selected; }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { _selected = selected; }

        void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Component
    {
        public CanvasGroup() { alpha = 1f; }

        public float alpha { get; set; }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>The rectangle covers the screen with its pivot at the centre, so this scales from screen pixels to its size.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera and the rectangle's position are ignored and true is always returned.
            // Unity projects the point onto the rectangle's plane through the camera and can
            // return false.
            Vector2 size = rect.sizeDelta;
            float sx = size.x > 0 ? size.x / Screen.width : 1f, sy = size.y > 0 ? size.y / Screen.height : 1f;
            localPoint = new Vector2((screenPoint.x - Screen.width / 2f) * sx, (screenPoint.y - Screen.height / 2f) * sy);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        protected Graphic() { color = Color.white; }

        public Color color { get; set; }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public Text() { text = string.Empty; }

        public string text { get; set; }
    }

    public class Selectable : UIBehaviour
    {
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [NonSerialized] ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [NonSerialized] ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
