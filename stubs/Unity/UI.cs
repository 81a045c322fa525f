// Stand-in for UnityEngine.Events, UnityEngine.UI and TextMeshPro: the events, controls and texts, nothing drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) {
            _listeners.Add(call);
        }

        public void Invoke() {
            foreach (UnityAction listener in _listeners.ToArray()) listener();
        }
    }

    public class UnityEvent<T0> {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) {
            _listeners.Add(call);
        }

        public void Invoke(T0 arg0) {
            foreach (UnityAction<T0> listener in _listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.UI {
    public class Button : MonoBehaviour {
        public class ButtonClickedEvent : UnityEvent {
        }

        /// <summary>Invoked by a click.</summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : MonoBehaviour {
        public class ToggleEvent : UnityEvent<bool> {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting it, as a click does, notifies onValueChanged of a change.</summary>
        public bool isOn {
            get { return _isOn; }
            set {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) {
            _isOn = value;
        }
    }

    public class LayoutElement : MonoBehaviour {
        public float minWidth;
        public float preferredWidth;
        public float minHeight;
        public float preferredHeight;
    }

    public class HorizontalLayoutGroup : MonoBehaviour {
        public float spacing;
    }
}

namespace TMPro {
    public enum TextWrappingModes {
        NoWrap,
        Normal
    }

    public enum TextAlignmentOptions {
        TopLeft,
        Left,
        Center
    }

    public class TextMeshProUGUI : UnityEngine.MonoBehaviour {
        /// <summary>Rich text: tags such as &lt;s&gt; are kept as written.</summary>
        public string text = "";
        public float fontSize = 36f;
        public bool enableAutoSizing;
        public float fontSizeMax;
        public float fontSizeMin;
        public TextWrappingModes textWrappingMode;
        public TextAlignmentOptions alignment;
        public UnityEngine.Color color = new UnityEngine.Color(1f, 1f, 1f, 1f);
        public UnityEngine.RectTransform rectTransform => (UnityEngine.RectTransform)transform;
    }
}
