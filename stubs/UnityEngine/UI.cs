// Headless stand-in of the Unity engine written for this project (no renderer): events and the UI components (state only, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners of a UI event. Instantiate copies them, rebinding those aimed inside the cloned hierarchy.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in m_listeners) copy.m_listeners.Add(Cloner.Remap(d, map));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction a in m_listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in m_listeners.ToArray()) a(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Touches in this stand-in are world touches: none is ever over a UI object.</summary>
    public class EventSystem : MonoBehaviour
    {
        static EventSystem s_fallback;
        static EventSystem s_current;

        /// <summary>The last EventSystem enabled, else a detached one (so scripts never see null).</summary>
        public static EventSystem current => s_current ? s_current : (s_fallback ?? (s_fallback = new EventSystem()));

        void OnEnable() { s_current = this; }

        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    /// <summary>Groups UI: its alpha and interactable flag are only stored (the start reads them).</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        string m_text = "";
        public string text { get => m_text; set => m_text = value ?? ""; }
        public Font font;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        float m_fillAmount = 1f;
        public float fillAmount { get => m_fillAmount; set => m_fillAmount = Mathf.Clamp01(value); }

        /// <summary>Sizes the RectTransform to the sprite's pixels (at the canvas' 100 reference pixels per unit).</summary>
        public void SetNativeSize()
        {
            if (sprite != null && transform is RectTransform rt)
                rt.sizeDelta = sprite.rect.size * (100f / sprite.pixelsPerUnit);
        }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    /// <summary>Keeps its value within [minValue, maxValue].</summary>
    public class Slider : Selectable
    {
        float m_min, m_max = 1f, m_value;

        public float minValue { get => m_min; set { if (m_min == value) return; m_min = value; Set(m_value); } }
        public float maxValue { get => m_max; set { if (m_max == value) return; m_max = value; Set(m_value); } }
        public float value { get => m_value; set => Set(value); }

        void Set(float v)
        {
            m_value = m_max < m_min ? Mathf.Clamp(v, m_max, m_min) : Mathf.Clamp(v, m_min, m_max);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>The Text that shows the input; it follows text.</summary>
        public Text textComponent;

        string m_text = "";
        public string text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                if (textComponent != null) textComponent.text = m_text;
            }
        }
    }
}
