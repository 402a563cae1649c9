// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): the components
// and events the plug-in and the game stand-in set up, keeping their values. Nothing is laid out or drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = new Color(1f, 1f, 1f);
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public struct ColorBlock
    {
        public Color normalColor, disabledColor;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        // What a pointer click does: the listeners run only on an active, interactable button.
        public void Click()
        {
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth, preferredWidth, minHeight, preferredHeight, flexibleWidth, flexibleHeight;
    }
}
