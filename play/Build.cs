using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    /// <summary>Small helpers for building scene objects in code.</summary>
    public static class Build
    {
        /// <summary>A new object under parent (null: a root), active unless told otherwise.</summary>
        public static GameObject Obj(string name, GameObject parent, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        /// <summary>A UI object with a RectTransform.</summary>
        public static GameObject UI(string name, GameObject parent, bool active = true)
        {
            var go = Obj(name, parent, active);
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>A screen canvas: 640 x 960 UI pixels at 1/100 world unit each, as the scenes' camera canvases.</summary>
        public static GameObject ScreenCanvas(string name, GameObject parent)
        {
            var c = UI(name, parent);
            c.AddComponent<Canvas>();
            c.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 960);
            c.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
            return c;
        }

        /// <summary>A hidden window with an Image, 560 x 400.</summary>
        public static GameObject Window(string name, GameObject parent)
        {
            var w = UI(name, parent, false);
            w.AddComponent<Image>();
            w.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 400);
            return w;
        }

        public static Text Text(string name, GameObject parent, string text = "")
        {
            var t = UI(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        /// <summary>A text whose string comes from TextData, as the scenes' LocalizeText did.</summary>
        public static Text LocText(string name, GameObject parent, TextData.TextType type)
        {
            var t = Text(name, parent);
            t.gameObject.AddComponent<LocalizeText>().text_type = type;
            return t;
        }

        public static Image Image(string name, GameObject parent, Sprite sprite = null)
        {
            var i = UI(name, parent).AddComponent<Image>();
            i.sprite = sprite;
            return i;
        }

        /// <summary>A button with an Image, a "Text" child holding its label, and its click handler.</summary>
        public static Button Button(string name, GameObject parent, string label, UnityAction onClick)
        {
            var go = UI(name, parent);
            go.AddComponent<Image>();
            var b = go.AddComponent<Button>();
            if (label != null) Text("Text", go, label);
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>A button whose label comes from TextData.</summary>
        public static Button LocButton(string name, GameObject parent, TextData.TextType type, UnityAction onClick)
        {
            var b = Button(name, parent, "", onClick);
            b.transform.Find("Text").gameObject.AddComponent<LocalizeText>().text_type = type;
            return b;
        }

        /// <summary>The button also closes the window (CloseButton).</summary>
        public static void CloseOn(Button b, GameObject window)
        {
            var c = b.gameObject.AddComponent<CloseButton>();
            c.CloseWindow = window;
            b.onClick.AddListener(c.OnButton);
        }

        /// <summary>The button also opens the window (OpenButton).</summary>
        public static void OpenOn(Button b, GameObject window)
        {
            var o = b.gameObject.AddComponent<OpenButton>();
            o.OpenObject = window;
            b.onClick.AddListener(o.onButton);
        }

        public static Slider Slider(string name, GameObject parent, float min, float max, float value)
        {
            var s = UI(name, parent).AddComponent<Slider>();
            s.minValue = min;
            s.maxValue = max;
            s.value = value;
            return s;
        }

        public static InputField InputField(string name, GameObject parent)
        {
            var go = UI(name, parent);
            go.AddComponent<Image>();
            var text = Text("Text", go);
            var input = go.AddComponent<InputField>();
            input.textComponent = text;
            return input;
        }

        /// <summary>
        /// A loading cover (LoadingManager) that locks the given canvas group; its "Black" child
        /// starts hidden.
        /// </summary>
        public static GameObject Loading(string name, GameObject parent, CanvasGroup locked)
        {
            var loading = UI(name, parent, false);
            var black = Image("Black", loading).gameObject;
            black.SetActive(false);
            var lm = loading.AddComponent<LoadingManager>();
            lm.canvas = new CanvasGroup[] { locked };
            lm.black = black;
            return loading;
        }

        /// <summary>
        /// Blank placeholder art: a w x h pixel texture, 100 pixels to a unit (so bounds are
        /// w/100 x h/100), pivot (px, py) in pixels, the centre by default.
        /// </summary>
        public static Sprite BlankSprite(string name, int w, int h, float px = -1f, float py = -1f)
        {
            var tex = new Texture2D(w, h);
            tex.name = name;
            var pivot = new Vector2(px < 0 ? 0.5f : px / w, py < 0 ? 0.5f : py / h);
            var s = Sprite.Create(tex, new Rect(0, 0, w, h), pivot, 100f);
            s.name = name;
            return s;
        }

        /// <summary>A blank clip; the music and sound printers show its name.</summary>
        public static AudioClip Clip(string name)
        {
            var c = AudioClip.Create(name, 1, 1, 44100, false);
            c.name = name;
            return c;
        }
    }
}
