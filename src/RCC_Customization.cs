using System;
using UnityEngine;

/// <summary>
/// Customization of the player's car: the customization and options menu modes, wheels,
/// drivetrain and repair.
/// </summary>
public static class RCC_Customization
{
    public static bool InCustomizeMode { get; private set; }
    public static bool InOptionsMenuMode { get; private set; }

    public static event Action CustomizationModeUpdate;
    public static event Action OptionsMenuModeUpdate;

    /// <summary>
    /// Customization mode holds the car: its control is off, so VehicleControl brakes it.
    /// </summary>
    public static void SetCustomizationMode(VehicleControl vehicle, bool state)
    {
        InCustomizeMode = state;

        if (vehicle)
            vehicle.ActiveControl = !state;

        CustomizationModeUpdate?.Invoke();
    }

    public static void SetOptionsMenuMode(bool state)
    {
        InOptionsMenuMode = state;

        OptionsMenuModeUpdate?.Invoke();
    }

    /// <summary>
    /// Each wheel model shows a copy of the prefab in place of the one it showed.
    /// </summary>
    public static void ChangeWheels(VehicleControl vehicle, GameObject wheelPrefab)
    {
        foreach (Transform wheel in vehicle.AllWheelModels)
        {
            foreach (Transform model in wheel)
                UnityEngine.Object.Destroy(model.gameObject);

            GameObject newModel = UnityEngine.Object.Instantiate(wheelPrefab, wheel.position, wheel.rotation);
            newModel.transform.SetParent(wheel);
        }
    }

    public static void SetDrivetrainMode(VehicleControl vehicle, VehicleControl.WheelType wheelType)
    {
        vehicle._wheelTypeChoise = wheelType;
    }

    public static void RepairCar(PlayerCar_MeshDamage meshDamage)
    {
        meshDamage.Repair();
    }
}
