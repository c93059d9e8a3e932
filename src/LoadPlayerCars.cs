using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Car and wheel prefabs, loaded once by GameManager.Awake; null until then.
/// </summary>
public static class LoadPlayerCars
{
    public static List<GameObject> PlayerCars;
    public static List<GameObject> ChangableWheels;
}
