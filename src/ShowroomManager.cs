/*
 * On Awake, stores single-player mode in prefs and drops any Photon connection; each frame, Escape
 * leaves fullscreen and Ctrl+Shift+F12 clears every saved pref.
 */
using UnityEngine;
using Photon.Pun;

public class ShowroomManager : MonoBehaviour
{
    private void Awake()
    {
        // GameManager reads this pref in its Awake to choose the single-player or lobby UI.
        PlayerPrefs.SetString(GamePrefs.Single_Multi_Pref, GameProperties.SinglePlayer);

        if (PhotonNetwork.IsConnected)
            PhotonNetwork.Disconnect();
    }

    public void OnDisconnectedFromPhoton()
    {
        Debug.Log("Disconnected from Photon.(CarShowroom)");
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && Screen.fullScreen)
        {
            Screen.fullScreen = false;
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.F12))
        {
            PlayerPrefs.DeleteAll();
            Debug.Log("prefs cleared");
        }
    }
}
