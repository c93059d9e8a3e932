using UnityEngine;

/// <summary>
/// Marks the root of the rear-view canvas; its child "Rear View Group" holds the CanvasGroup.
/// </summary>
public class RearViewCanvas : MonoBehaviour
{
}
