// Stand-ins for the other outside code the scripts use: TMPro.TMP_Text, RealisticEngineSound (its
// sound is a device: it only holds the values it is fed), AmplifyColorEffect, FastShadowReceiver's
// MeshTreeBase, HorizontalLineAttribute and WheelSkidmarks (plain components).
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }
}

namespace FastShadowReceiver
{
    public class MeshTreeBase : ScriptableObject { }
}

public class RealisticEngineSound : MonoBehaviour
{
    public float carMaxSpeed, engineCurrentRPM, carCurrentSpeed;
    public bool isShifting, gasPedalPressing, isReversing;
}

public class AmplifyColorEffect : MonoBehaviour { }

public class WheelSkidmarks : MonoBehaviour { }

[System.AttributeUsage(System.AttributeTargets.Field)]
public class HorizontalLineAttribute : PropertyAttribute
{
    public float Thickness { get; set; } = 2;
    public float Padding { get; set; } = 10;
}
