/// <summary>
/// Values of the single/multi player preference and scene names.
/// </summary>
public static class GameProperties
{
    public const string SinglePlayer = "SinglePlayer";
    public const string MultiPlayer = "MultiPlayer";
    public const string CarShowroom_Scene_Name = "CarShowroom";
}
