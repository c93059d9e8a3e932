/*
 * Runs the driving scene's shared state and input. Awake reads saved prefs for single or
 * multiplayer mode, mirror visibility and graphics level. It also snapshots the scene roots,
 * caches the car and wheel prefab lists, applies the quality level and mutes audio. Start then
 * staggers menu setup, unmuting and the back or lobby buttons with timed Invokes. Update maps Q,
 * O, T and M to quality, options buttons, map camera and rear mirror toggles; O, T and M are
 * ignored in customization or options menu mode. Mirror visibility is static so player and
 * customization events can refresh it through Update_RearViewMirror_Rect.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Also read by LobbyManager and SplashManager so those scenes cap to the same frame rate.
    /// </summary>
    public static int AppTargetFrameRate { get; } = 60;

    [SerializeField][Space(10f)]
    private PlayerInGame _playerInGame;
    [SerializeField]
    private RCC_CustomizerExample rcc_CustomizerExample;
    [SerializeField][HorizontalLine]
    private Camera _mainCamera;
    /// <summary>
    /// Colour-grading effect on the main camera, fetched in Awake and switched on or off by
    /// ApplyQualityChanges.
    /// </summary>
    AmplifyColorEffect _mainCamACE;
    [SerializeField]
    private Camera mapCamera;
    [SerializeField][HorizontalLine]
    private GameObject UiRoot;
    [SerializeField]
    private GameObject ChangeLUTTex;
    /// <summary>
    /// True while the map camera replaces the main camera; it blocks the O and M keys and is reset
    /// in OnDisable.
    /// </summary>
    public static bool MapCamViewActive { get; private set; } = false;
    [SerializeField][Space(10f)]
    private UiCanvasFields _uiCanvasFields;

    [Space(10f)]
    public TMP_Text GameMessagesTxt;

    /// <summary>
    /// Snapshot of the active scene's root objects at Awake time, so objects created later are not
    /// in it; Find_RearViewCanvasGroup searches only this list.
    /// </summary>
    public static List<GameObject> InitialRootGameObjectsList { get; private set; } = new List<GameObject>();

    [HorizontalLine] public FastShadowReceiver.MeshTreeBase meshTree;
    public Transform meshTransform;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider CarBody_Color_R;
    public Slider CarBody_Color_G;
    public Slider CarBody_Color_B;

    [Space(10f)]
    public Slider CarBody_Metallic;
    public Slider CarBody_Smoothness;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider CarBody_Specular_R;
    public Slider CarBody_Specular_G;
    public Slider CarBody_Specular_B;

    [Space(10f)]
    public Slider CarBody_ReflGloss;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider CarBody_Fresnel_R;
    public Slider CarBody_Fresnel_G;
    public Slider CarBody_Fresnel_B;

    [Space(10f)]
    public Slider CarBody_FresnelPower;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider Wheels_Color_R;
    public Slider Wheels_Color_G;
    public Slider Wheels_Color_B;

    [Space(10f)]
    public Slider Wheels_Smoothness;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider Wheels_Specular_R;
    public Slider Wheels_Specular_G;
    public Slider Wheels_Specular_B;

    [Space(10f)]
    public Slider Specular_Smoothness;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider Glow_Color_R;
    public Slider Glow_Color_G;
    public Slider Glow_Color_B;

    [Space(10f)]
    public Slider Glow_Alpha;

    [SerializeField]
    [HorizontalLine(Thickness = 1, Padding = 16f)]
    private CanvasGroup _rearViewCanvasGroup;
    /// <summary>
    /// Static copy so the static Update_RearViewMirror_Rect can reach the group; when the
    /// serialized field is empty, the scene roots are searched instead.
    /// </summary>
    private static CanvasGroup RearViewCanvasGroup;

    [Space(4f)]
    public RawImage RearView_RawImage;

    /// <summary>
    /// Backing field for mirror visibility; ToggleRearMirror and MapViewCamera write it directly
    /// and then call Update_RearViewMirror_Rect themselves.
    /// </summary>
    private static bool m_renderMirrorTex_Visible;

    [SerializeField][Space(5f)]
    private Dropdown _graphicsLevelDropdown;
    /// <summary>
    /// Set while ChangeGraphicsQuality runs so repeated Q presses are ignored until
    /// ClearGameMessagesTxt resets it about a second later.
    /// </summary>
    private bool _isChangingQuality;
    public PlayerInGame PlayerInGame { get { return _playerInGame; } }
    public RCC_CustomizerExample RCC_CustomizerExample { get { return rcc_CustomizerExample; } }
    public Camera MainCamera { get { return _mainCamera; } }

    /// <summary>
    /// Raised by Update_RearViewMirror_Rect with true when the mirror group was made visible and
    /// false when it was hidden.
    /// </summary>
    public static event System.Action<bool> OnMirrorTexVisibilityChange;

    public static bool RenderMirrorTex_Visible
    {
        get
        {
            return m_renderMirrorTex_Visible;
        }
        set
        {
            // Assigning through the property refreshes the mirror at once but, unlike
            // ToggleRearMirror, does not save the preference.
            m_renderMirrorTex_Visible = value;
            Update_RearViewMirror_Rect();
        }
    }

    public static int GraphicsQualityLevel { get; private set; }

    public static string SingleMultiPref { get; set; }

    private void Awake()
    {
        // Defaults to single player when no mode has been saved.
        SingleMultiPref = PlayerPrefs.GetString(GamePrefs.Single_Multi_Pref, GameProperties.SinglePlayer);

        Application.targetFrameRate = AppTargetFrameRate;

        // ApplyQualityChanges toggles this component later in this Awake, so it must be cached
        // first.
        _mainCamACE = _mainCamera.GetComponent<AmplifyColorEffect>();

        // A new list each Awake, so a reloaded scene does not keep roots from an earlier load.
        InitialRootGameObjectsList = new List<GameObject>();
        InitialRootGameObjectsList.AddRange(SceneManager.GetActiveScene().GetRootGameObjects());

        // Loaded from Resources only when still null, then reused on later loads; sorting by name
        // makes the list order independent of the order Resources returns.
        if (LoadPlayerCars.PlayerCars == null)
        {
            LoadPlayerCars.PlayerCars =
                Resources.LoadAll("PlayerCarPrefabs", typeof(GameObject))
                .OrderBy(go => go.name).Cast<GameObject>().ToList();
        }

        if (LoadPlayerCars.ChangableWheels == null)
        {
            LoadPlayerCars.ChangableWheels =
                Resources.LoadAll("ChangableWheels", typeof(GameObject))
                .OrderBy(go => go.name).Cast<GameObject>().ToList();
        }

        // Hidden until the delayed SetActive_BackToCarSelect decides which of these buttons to
        // show.
        _uiCanvasFields.BackToCarSelect.SetActive(false);
        _uiCanvasFields.SlowMotionButton.SetActive(false);
        mapCamera.enabled = false;

        // Prefers the serialized group; the root search runs only when it is unassigned, which
        // relies on InitialRootGameObjectsList being filled above.
        Get_RearViewCanvasGroup();

        if (!RearViewCanvasGroup)
            Find_RearViewCanvasGroup();

        RearViewCanvasGroup.alpha = 0;

        // Set initial rear mirror texture visibility state.
        m_renderMirrorTex_Visible = PlayerPrefs.GetInt(GamePrefs.RenderMirrorVisiblePref, 1) == 1;
        // With no player car yet, the mirror stays hidden; calls from the events subscribed in
        // OnEnable refresh it later.
        Update_RearViewMirror_Rect();

        if (_graphicsLevelDropdown)
        {
            // The listener is added before the dropdown value is set below, so that assignment can
            // apply the quality level through this listener when it changes the value.
            _graphicsLevelDropdown.onValueChanged.AddListener((int a) => { GetGrahicLevelFromDropdown(); });
        }

        // Level 0 is NORMAL and 1 is PERFORMANCE in ApplyQualityChanges; any other saved value
        // changes no settings.
        GraphicsQualityLevel = PlayerPrefs.GetInt(GamePrefs.GraphicsQualityLevelPref, 0);

        if (_graphicsLevelDropdown)
        {
            _graphicsLevelDropdown.value = GraphicsQualityLevel;
        }

        SetGraphicsQuality(GraphicsQualityLevel);

        // MUTE THE AUDIO LISTENER UNTIL WE LOAD IN (in Start).
        AudioListener.volume = 0;
    }

    public void OnEnable()
    {
        // These are static events, so the matching removals in OnDisable stop a disabled or
        // destroyed manager from still being called.
        PlayerInGame.OnPlayerCarUpdate += Update_RearViewMirror_Rect;
        PlayerInGame.OnResetCarFromCustomizationMode += OnResetCarFromCustomizationMode;
        RCC_Customization.OptionsMenuModeUpdate += Update_RearViewMirror_Rect;
        RCC_Customization.CustomizationModeUpdate += Update_RearViewMirror_Rect;

        GameMessagesTxt.text = string.Empty;
    }

    public void OnDisable()
    {

        // The property is static, so it is cleared here to keep map-view state from carrying over
        // to a later instance.
        MapCamViewActive = false;

        PlayerInGame.OnPlayerCarUpdate -= Update_RearViewMirror_Rect;
        PlayerInGame.OnResetCarFromCustomizationMode -= OnResetCarFromCustomizationMode;
        RCC_Customization.OptionsMenuModeUpdate -= Update_RearViewMirror_Rect;
        RCC_Customization.CustomizationModeUpdate -= Update_RearViewMirror_Rect;
    }

    private void Start()
    {
        // Timed calls fire in this order: menus at 0.25 s, audio at 1 s, and back or lobby buttons
        // at 4 s.
        Invoke(nameof(ManageMenusOnStart), 0.25f);

        Invoke(nameof(UnmuteAudioListener), 1f);

        Invoke(nameof(SetActive_BackToCarSelect), 4f);
    }

    private void SetActive_BackToCarSelect()
    {
        // Single player gets back-to-car-select and slow motion; any other mode string gets
        // return-to-lobby only.
        if (SingleMultiPref == GameProperties.SinglePlayer)
        {
            // '_uiCanvasFields.BackToCarSelect.SetActive(false)' has been called in Awake().
            _uiCanvasFields.BackToCarSelect.SetActive(true);
            _uiCanvasFields.ReturnToLobby.SetActive(false);
            _uiCanvasFields.SlowMotionButton.SetActive(true);
        }
        else
        {
            _uiCanvasFields.BackToCarSelect.SetActive(false);
            _uiCanvasFields.ReturnToLobby.SetActive(true);
        }
    }

    private void ManageMenusOnStart()
    {
        _uiCanvasFields.CustomizationPanel.SetGameObjectAndCanvasGroupState(false, 1f, true, true);
        _uiCanvasFields.OptionsPanel.SetGameObjectAndCanvasGroupState(false, 1f, true, true);
    }

    private void UnmuteAudioListener()
    {
        // UNMUTE THE AUDIO LISTENER THAT WAS MUTED IN Awake().
        AudioListener.volume = 1f;
    }

    public void RandomColor_CarBody()
    {
        // Setting Slider.value raises onValueChanged, so listeners on these sliders receive the
        // new random channel values from 0 to 1.
        CarBody_Color_R.value = Random.Range(0, 1f);
        CarBody_Color_G.value = Random.Range(0, 1f);
        CarBody_Color_B.value = Random.Range(0, 1f);
    }

    public void RandomSpecularColor_CarBody()
    {
        // Specular channels stay within 0.4 to 0.8 instead of the full 0 to 1 range used for the
        // base colours.
        CarBody_Specular_R.value = Random.Range(0.4f, 0.8f);
        CarBody_Specular_G.value = Random.Range(0.4f, 0.8f);
        CarBody_Specular_B.value = Random.Range(0.4f, 0.8f);
    }

    public void RandomFresnelColor_CarBody()
    {
        CarBody_Fresnel_R.value = Random.Range(0, 1f);
        CarBody_Fresnel_G.value = Random.Range(0, 1f);
        CarBody_Fresnel_B.value = Random.Range(0, 1f);
    }

    public void RandomColor_Wheels()
    {
        Wheels_Color_R.value = Random.Range(0, 1f);
        Wheels_Color_G.value = Random.Range(0, 1f);
        Wheels_Color_B.value = Random.Range(0, 1f);
    }

    public void RandomSpecularColor_Wheels()
    {
        Wheels_Specular_R.value = Random.Range(0.4f, 0.8f);
        Wheels_Specular_G.value = Random.Range(0.4f, 0.8f);
        Wheels_Specular_B.value = Random.Range(0.4f, 0.8f);
    }

    public void RandomGlowColor_Wheels()
    {
        Glow_Color_R.value = Random.Range(0, 1f);
        Glow_Color_G.value = Random.Range(0, 1f);
        Glow_Color_B.value = Random.Range(0, 1f);
    }

    /// <summary>
    /// Applies the settings first, then records the level in the static property and saves it so
    /// the next Awake restores it.
    /// </summary>
    public void SetGraphicsQuality(int level)
    {
        ApplyQualityChanges(level);

        GraphicsQualityLevel = level;

        PlayerPrefs.SetInt(GamePrefs.GraphicsQualityLevelPref, level);
    }

    private void GetGrahicLevelFromDropdown()
    {
        // The dropdown option index is used directly as the level, so option 0 means NORMAL and
        // option 1 means PERFORMANCE.
        SetGraphicsQuality(_graphicsLevelDropdown.value);
    }

    private IEnumerator ChangeGraphicsQuality()
    {
        _isChangingQuality = true;

        GameMessagesTxt.text = "Changing graphics quality...";

        // Need a break here to print the message before changing the graphics quality.
        yield return null;

        // Toggles between the two levels: 0 becomes 1, and any other value becomes 0.
        if (GraphicsQualityLevel == 0)
        {
            GraphicsQualityLevel = 1;
            if (_graphicsLevelDropdown)
            {
                // Changing the dropdown value raises its listener, which applies the level as well
                // before the explicit call below.
                _graphicsLevelDropdown.value = 1;
            }
            SetGraphicsQuality(1);
        }
        else
        {
            GraphicsQualityLevel = 0;
            if (_graphicsLevelDropdown)
            {
                _graphicsLevelDropdown.value = 0;
            }
            SetGraphicsQuality(0);
        }

        // Keeps the message on screen for a second; the guard flag stays set until it is cleared.
        yield return new WaitForSeconds(1f);

        ClearGameMessagesTxt();
    }

    private void ApplyQualityChanges(int level)
    {
        // Levels other than 0 and 1 match no case and leave every setting as it was.
        switch (level)
        {
            case 0: // NORMAL
                Physics.defaultSolverIterations = 7;
                Time.fixedDeltaTime = 0.02f;
                // Caps how much game time one slow frame may advance; PERFORMANCE allows 0.24 s,
                // twice this value.
                Time.maximumDeltaTime = 0.12f;
                QualitySettings.particleRaycastBudget = 250;
                QualitySettings.lodBias = 1.5f;
                // A limit of 0 keeps full-resolution textures; PERFORMANCE's limit of 2 skips two
                // mip levels, a quarter of the width and height.
                QualitySettings.globalTextureMipmapLimit = 0;
                _mainCamACE.enabled = true;
                ChangeLUTTex.SetActive(true);
                Enable_ACE_HDR_ForRearViewCamera(true);
                break;
            case 1: // PERFORMANCE
                Physics.defaultSolverIterations = 5;
                Time.fixedDeltaTime = 0.02f;
                Time.maximumDeltaTime = 0.24f;
                QualitySettings.particleRaycastBudget = 200;
                QualitySettings.lodBias = 1.2f;
                QualitySettings.globalTextureMipmapLimit = 2;
                _mainCamACE.enabled = false;
                ChangeLUTTex.SetActive(false);
                Enable_ACE_HDR_ForRearViewCamera(false);
                break;
        }
    }

    private void Enable_ACE_HDR_ForRearViewCamera(bool enable)
    {
        // Before a player car exists the rear-view camera is not touched, so during Awake this
        // usually returns early.
        if (!PlayerInGame.PlayerCar)
            return;

        _playerInGame.RearViewCamera.
            GetComponent<AmplifyColorEffect>().enabled = enable;
    }

    public void Show_Hide_OptionsButtons()
    {
        // Opening the options buttons first closes the customizer menus and returns to the
        // dashboard; a second call only hides the buttons.
        if (!_uiCanvasFields.OptionsButtons.activeSelf)
        {
            rcc_CustomizerExample.CloseAllMenus();

            _uiCanvasFields.OptionsButtons.SetActive(true);
            _uiCanvasFields.CustomizationPanel.SetActive(false);
            _uiCanvasFields.DashboardPanel.SetActive(true);
            _uiCanvasFields.OptionsPanel.SetActive(false);
        }
        else if (_uiCanvasFields.OptionsButtons.activeSelf)
        {
            _uiCanvasFields.OptionsButtons.SetActive(false);
        }
    }

    public void OnResetCarFromCustomizationMode()
    {
        // Leaves customization mode before closing its menus, then brings back the dashboard and
        // settings buttons.
        rcc_CustomizerExample.ExitCustomizationMode();
        rcc_CustomizerExample.CloseAllMenus();

        _uiCanvasFields.CustomizationPanel.SetActive(false);
        _uiCanvasFields.OptionsPanel.SetActive(false);
        _uiCanvasFields.OptionsButtons.SetActive(false);

        _uiCanvasFields.DashboardPanel.SetActive(true);
        _uiCanvasFields.SettingsButtons.SetActive(true);
    }

    public void ToggleRearMirror()
    {
        // Flips visibility and saves it, so both the next Awake and leaving map view restore this
        // choice.
        if (m_renderMirrorTex_Visible)
        {
            m_renderMirrorTex_Visible = false;
            PlayerPrefs.SetInt(GamePrefs.RenderMirrorVisiblePref, 0);
        }
        else if (!m_renderMirrorTex_Visible)
        {
            m_renderMirrorTex_Visible = true;
            PlayerPrefs.SetInt(GamePrefs.RenderMirrorVisiblePref, 1);
        }

        Update_RearViewMirror_Rect();
    }

    public void MapViewCamera()
    {
        // Entering map view hides the HUD buttons and the mirror without touching the saved
        // preference; leaving restores them and rereads the mirror setting from prefs.
        if (!mapCamera.enabled)
        {
            mapCamera.enabled = true;
            MapCamViewActive = true;
            _mainCamera.enabled = false;
            UiRoot.SetActive(false);

            _uiCanvasFields.ChangeCameraButton.SetActive(false);
            _uiCanvasFields.RearMirrorButton.SetActive(false);
            _uiCanvasFields.GearSettingsButton.SetActive(false);
            _uiCanvasFields.EngineSoundsButton.SetActive(false);
            _uiCanvasFields.SlowMotionButton.SetActive(false);
            _uiCanvasFields.OptionsButtons.SetActive(false);
            m_renderMirrorTex_Visible = false;
        }
        else if (mapCamera.enabled)
        {
            mapCamera.enabled = false;
            MapCamViewActive = false;
            _mainCamera.enabled = true;
            UiRoot.SetActive(true);

            _uiCanvasFields.ChangeCameraButton.SetActive(true);
            _uiCanvasFields.RearMirrorButton.SetActive(true);
            _uiCanvasFields.GearSettingsButton.SetActive(true);
            _uiCanvasFields.EngineSoundsButton.SetActive(true);
            // Slow motion returns only in single player, matching SetActive_BackToCarSelect.
            if (SingleMultiPref == GameProperties.SinglePlayer)
            {
                _uiCanvasFields.SlowMotionButton.SetActive(true);
            }

            m_renderMirrorTex_Visible = PlayerPrefs.GetInt(GamePrefs.RenderMirrorVisiblePref, 1) == 1;
        }

        Update_RearViewMirror_Rect();
    }

    private void Update()
    {
        // The flag stops a second coroutine from starting while one is still showing its message.
        if (Input.GetKeyUp(KeyCode.Q) && !_isChangingQuality)
        {
            StartCoroutine(ChangeGraphicsQuality());
        }

        if (Input.GetKeyUp(KeyCode.O) && !MapCamViewActive && !RCC_Customization.InCustomizeMode && !RCC_Customization.InOptionsMenuMode)
        {
            Show_Hide_OptionsButtons();
        }

        // If maincamera is active(otherwise active mapcamera), toggle the active maincamera and mapcamera with 'T' key.
        if (Input.GetKeyUp(KeyCode.T) && !RCC_Customization.InCustomizeMode && !RCC_Customization.InOptionsMenuMode)
        {
            MapViewCamera();
        }

        // If maincamera is active and 'M' is pressed(toggle the RearViewCanvasGroup raw image visibility).
        if (Input.GetKeyUp(KeyCode.M) && !MapCamViewActive && !RCC_Customization.InCustomizeMode && !RCC_Customization.InOptionsMenuMode)
        {
            ToggleRearMirror();
        }

        // Checked every frame; it acts only on its key combination.
        PlayerPrefsDeleteAll();
    }

    private void ClearGameMessagesTxt()
    {
        GameMessagesTxt.text = string.Empty;

        // Clearing the message also re-enables the Q key.
        _isChangingQuality = false;
    }

    private static void Find_RearViewCanvasGroup()
    {
        foreach (var root in InitialRootGameObjectsList)
        {
            // Every root is checked, so when several carry RearViewCanvas the last match wins; the
            // child must be named exactly "Rear View Group".
            if (root.TryGetComponent(out RearViewCanvas rearViewCanvas))
                RearViewCanvasGroup = rearViewCanvas.transform.Find("Rear View Group").GetComponent<CanvasGroup>();
        }
    }

    private void Get_RearViewCanvasGroup()
    {
        RearViewCanvasGroup = _rearViewCanvasGroup;
    }

    public static void Update_RearViewMirror_Rect()
    {
        // Runs a lazy lookup when the static reference is unset or refers to a destroyed object.
        if (!RearViewCanvasGroup)
            Find_RearViewCanvasGroup();

        // Shows the mirror only when the preference is on and a player car exists; listeners are
        // notified in both cases.
        if (m_renderMirrorTex_Visible && PlayerInGame.PlayerCar)
        {
            RearViewCanvasGroup.alpha = 1;
            OnMirrorTexVisibilityChange?.Invoke(true);
        }
        else
        {
            RearViewCanvasGroup.alpha = 0;
            OnMirrorTexVisibilityChange?.Invoke(false);
        }
    }

    // Non essential. This is available just in case you want to reset game data.
    public static void PlayerPrefsDeleteAll()
    {
        // Fires only while left Ctrl, Shift and Alt are held and F12 is released.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyUp(KeyCode.F12))
        {
            PlayerPrefs.DeleteAll();

            Debug.Log("prefs cleared...");
        }
    }
}
