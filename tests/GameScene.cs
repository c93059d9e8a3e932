using System.Linq;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// The example's scenes, started fresh for each test.
/// </summary>
static class GameScene
{
    /// <summary>
    /// Starts the example, sets the given prefs (int or string), loads Game and runs the given
    /// time; returns the player's car.
    /// </summary>
    public static VehicleControl Load(float seconds, params (string key, object value)[] prefs)
    {
        Scenes.Start();
        PhotonNetwork.SetState(false, false);
        RCC_Customization.SetCustomizationMode(null, false);
        RCC_Customization.SetOptionsMenuMode(false);
        foreach (var (key, value) in prefs)
        {
            if (value is int i) PlayerPrefs.SetInt(key, i); else PlayerPrefs.SetString(key, (string)value);
        }
        Scenes.Load("Game");
        Engine.Run(seconds);
        return PlayerInGame.PlayerCar;
    }

    public static VehicleControl.WheelComponent[] Wheels(VehicleControl car) => (VehicleControl.WheelComponent[])
        typeof(VehicleControl).GetField("_carWheels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(car);

    public static GameObject Find(string name) => SearchUtility.FindAllObjectsByName(name, false).First();

    public static T Get<T>(string name) => Find(name).GetComponent<T>();

    /// <summary>
    /// Presses the last key while holding the others, as the example's key command does.
    /// </summary>
    public static void Key(params KeyCode[] keys) => Program.Run("key " + string.Join("+", keys));
}
