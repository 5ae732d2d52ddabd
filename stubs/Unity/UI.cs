// Stand-in for uGUI (UnityEngine.UI, UnityEngine.Events) and TextMeshPro (TMPro): the widgets that
// the scripts set, as the screen's text shows them.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T>
    {
        Action<T> listeners;
        public void AddListener(Action<T> call) => listeners += call;
        public void Invoke(T value) => listeners?.Invoke(value);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1;
        internal override string Show() => $"[image fill {fillAmount.ToString("0.##", CultureInfo.InvariantCulture)} {color}]";
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new();
        internal override string Show() => interactable ? null : "[not interactable]";
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
        internal override string Show() => "\"" + text + "\"";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
        public UnityEvent<string> onSubmit = new();

        /// <summary>Gives the field the keyboard; here the host's typed text reaches it either way.</summary>
        public void ActivateInputField() { }

        internal override string Show() => "[input \"" + text + "\"]";
    }
}
