using UnityEngine;

/// <summary>
/// Targets of the customizer's UI buttons: entering and leaving customization mode, and its menus.
/// </summary>
public class RCC_CustomizerExample : MonoBehaviour
{
    public GameObject[] menus;

    public void EnterCustomizationMode()
    {
        RCC_Customization.SetCustomizationMode(PlayerInGame.PlayerCar, true);
    }

    public void ExitCustomizationMode()
    {
        RCC_Customization.SetCustomizationMode(PlayerInGame.PlayerCar, false);
    }

    public void OpenMenu(GameObject menu)
    {
        foreach (GameObject m in menus)
            m.SetActive(m == menu);

        RCC_Customization.SetOptionsMenuMode(true);
    }

    public void CloseAllMenus()
    {
        foreach (GameObject m in menus)
            m.SetActive(false);

        RCC_Customization.SetOptionsMenuMode(false);
    }
}
