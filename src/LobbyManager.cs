/*
 * Caps the frame rate to GameManager's shared target value on Awake.
 */
using UnityEngine;

public class LobbyManager : MonoBehaviour
{
    private void Awake()
    {
        Application.targetFrameRate = GameManager.AppTargetFrameRate;
    }
}
