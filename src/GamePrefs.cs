/// <summary>
/// Names of the saved preferences shared by the scenes.
/// </summary>
public static class GamePrefs
{
    public const string Single_Multi_Pref = "Single_Multi_Pref";
    public const string RenderMirrorVisiblePref = "RenderMirrorVisiblePref";
    public const string GraphicsQualityLevelPref = "GraphicsQualityLevelPref";
    public const string WheelsSliderPrefs = "WheelsSliderPrefs";
    /// <summary>
    /// Index into LoadPlayerCars.PlayerCars of the chosen car, saved by the car-select screen.
    /// </summary>
    public const string PlayerCarPref = "PlayerCarPref";
}
