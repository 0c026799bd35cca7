// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and
// TextMeshPro (TMPro): the widgets keep their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (Action a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (Action<T0> a in listeners.ToArray()) a(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        void Awake() => current = this;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class Slider : Behaviour
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float current;

        /// <summary>A new value calls the listeners, as the engine's slider does.</summary>
        public float value
        {
            get => current;
            // Unity's slider clamps a set value to its minValue to maxValue range (0 to 1 by
            // default) and rounds it when wholeNumbers is on, but this stub stores any float as
            // given.
            set { if (current != value) { current = value; onValueChanged.Invoke(value); } }
        }
    }

    public class Toggle : Behaviour
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool current;

        public bool isOn
        {
            get => current;
            set { if (current != value) { current = value; onValueChanged.Invoke(value); } }
        }
    }

    public class VerticalLayoutGroup : Behaviour { }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        public class SubmitEvent : UnityEvent<string> { }

        public string text = "";
        public bool resetOnDeActivation;
        public SubmitEvent onEndEdit = new SubmitEvent();

        public void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField()
        {
            if (resetOnDeActivation) text = "";
        }

        /// <summary>The host program: the user types text and ends the edit.</summary>
        public void EndEdit(string typed)
        {
            text = typed;
            onEndEdit.Invoke(typed);
        }
    }
}
