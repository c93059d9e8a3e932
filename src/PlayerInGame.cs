using System;
using UnityEngine;

/// <summary>
/// Spawns the player's chosen car at this transform and puts it back here on reset.
/// </summary>
public class PlayerInGame : MonoBehaviour
{
    public static VehicleControl PlayerCar { get; private set; }

    /// <summary>
    /// The camera that is part of the spawned car.
    /// </summary>
    public Camera RearViewCamera { get; private set; }

    public static event Action OnPlayerCarUpdate;
    public static event Action OnResetCarFromCustomizationMode;

    // Start runs after GameManager.Awake has loaded LoadPlayerCars.
    private void Start()
    {
        GameObject car = Instantiate(LoadPlayerCars.PlayerCars[PlayerPrefs.GetInt(GamePrefs.PlayerCarPref, 0)], transform.position, transform.rotation);

        PlayerCar = car.GetComponent<VehicleControl>();
        RearViewCamera = car.GetComponentsInChildren<Camera>()[0];

        OnPlayerCarUpdate?.Invoke();
    }

    public void ResetCar()
    {
        PlayerCar.transform.SetPositionAndRotation(transform.position, transform.rotation);

        Rigidbody carRigid = PlayerCar.GetComponent<Rigidbody>();
        carRigid.velocity = Vector3.zero;
        carRigid.angularVelocity = Vector3.zero;

        if (RCC_Customization.InCustomizeMode)
            OnResetCarFromCustomizationMode?.Invoke();
    }
}
