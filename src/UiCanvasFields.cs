using UnityEngine;

/// <summary>
/// The driving scene's UI objects that GameManager shows and hides.
/// </summary>
[System.Serializable]
public class UiCanvasFields
{
    public GameObject BackToCarSelect;
    public GameObject SlowMotionButton;
    public GameObject ReturnToLobby;
    public GameObject CustomizationPanel;
    public GameObject OptionsPanel;
    public GameObject OptionsButtons;
    public GameObject DashboardPanel;
    public GameObject SettingsButtons;
    public GameObject ChangeCameraButton;
    public GameObject RearMirrorButton;
    public GameObject GearSettingsButton;
    public GameObject EngineSoundsButton;
}
