// Stand-in for Unity's events and UI (UnityEvent, UnityAction, Slider, Dropdown, RawImage): values
// that the game and the host's clicks set.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        float sliderValue;
        public float minValue, maxValue = 1;

        public float value { get { return sliderValue; } set { sliderValue = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class Dropdown : MonoBehaviour
    {
        int dropdownValue;

        [System.NonSerialized] public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        /// <summary>Raises onValueChanged only when the value changes.</summary>
        public int value
        {
            get { return dropdownValue; }
            set
            {
                if (dropdownValue == value) return;
                dropdownValue = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class RawImage : MonoBehaviour { }
}
