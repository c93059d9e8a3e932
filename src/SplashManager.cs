/*
 * Hides the play buttons and loading text on Awake and shows the buttons two seconds after Start;
 * a load request shows the loading text and loads the showroom scene once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashManager : MonoBehaviour
{
    [SerializeField]
    private GameObject playButtons;
    [SerializeField]
    private GameObject loadingTextGo;

    private bool loadLevel_CarShowroom_Called;

    private void Awake()
    {
        playButtons.SetActive(false);
        loadingTextGo.SetActive(false);
    }

    private void Start()
    {
        Application.targetFrameRate = GameManager.AppTargetFrameRate;

        Invoke("ActivateGameObjects", 2f);
    }

    private void ActivateGameObjects()
    {
        playButtons.SetActive(true);
    }

    public void Call_LoadLevelCarShowroom()
    {
        loadingTextGo.SetActive(true);

        // The flag ensures repeated requests load the scene only once, and the 0.04 s delay leaves
        // time for the loading text to render before the load begins.
        if (!loadLevel_CarShowroom_Called)
        {
            loadLevel_CarShowroom_Called = true;
            Invoke("LoadLevelCarShowroom", 0.04f);
        }
    }

    public void LoadLevelCarShowroom()
    {
        SceneManager.LoadScene(GameProperties.CarShowroom_Scene_Name);
    }

    private void Update()
    {
    }
}
