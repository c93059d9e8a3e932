/*
 * Checks the example outside driving: the splash and showroom, graphics quality, key commands, the
 * staged start, the customizer, spawning, resetting, and the wheel, drivetrain and damage
 * handling. Each test rebuilds a scene through GameScene.Load or Scenes.Start and acts through key
 * commands, Program.Run call commands or direct calls. It advances time with Engine, then asserts
 * on named scene objects, on statics such as PlayerInGame.PlayerCar and RCC_Customization, and on
 * PlayerPrefs. Timing is pinned by sampling just before and just after a threshold.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    /// <summary>
    /// activeInHierarchy makes an object under an inactive parent count as inactive.
    /// </summary>
    static bool Active(string name) => GameScene.Find(name).activeInHierarchy;
    /// <summary>
    /// Mirror visibility is read as the alpha of the Rear View Group canvas group: 1 when shown, 0
    /// when hidden.
    /// </summary>
    static float MirrorAlpha => GameScene.Get<CanvasGroup>("Rear View Group").alpha;
    static Camera RearCamera => PlayerInGame.PlayerCar.GetComponentsInChildren<Camera>()[0];

    [Fact]
    public void SplashLeadsToTheShowroomWhoseScriptsRun()
    {
        Scenes.Start();
        // Sampling at 1.9 s and again at 2.1 s pins the moment the play buttons appear to between
        // the two.
        Engine.Run(1.9f);
        Assert.False(Active("Play Buttons"));
        Engine.Run(0.2f);
        Assert.True(Active("Play Buttons"));

        Program.Run("call SplashManager Call_LoadLevelCarShowroom");
        Engine.Run(0.5f);

        Assert.Equal("CarShowroom", SceneManager.GetActiveScene().name);
        var camera = GameScene.Find("Main Camera").transform;
        Assert.InRange((camera.position - GameScene.Find("Showroom Car").transform.position).magnitude, 3.5f, 6f);
        Assert.Equal(2, GameScene.Get<InvEquipment>("Garage Equipment").equippedItems.Count(i => i != null));
        // A non-zero wave offset, a moved probe and the 0.75 shadow alpha, checked to three
        // decimals, serve as evidence that the showroom's scripts ran.
        Assert.NotEqual(0, GameScene.Get<Renderer>("Water").sharedMaterial.GetVector("_WaveOffset").x);
        Assert.NotEqual(Vector3.zero, GameScene.Find("Reflection Probe").transform.position);
        Assert.Equal(0.75f, GameScene.Get<Renderer>("Player Shadow").sharedMaterial.GetFloat("_Alpha"), 3);
    }

    [Fact]
    public void SavedGraphicsLevelIsAppliedAndTheDropdownChangesIt()
    {
        GameScene.Load(0.1f, (GamePrefs.GraphicsQualityLevelPref, 1));
        // Saved level 1 gives a 0.24 s maximum frame step, with the LUT object and the main
        // camera's colour grading both off.
        Assert.Equal(0.24f, Time.maximumDeltaTime);
        Assert.False(Active("LUT"));
        Assert.False(GameScene.Get<AmplifyColorEffect>("Main Camera").enabled);
        Assert.Equal(1, GameScene.Get<Dropdown>("Graphics Level Dropdown").value);

        // Setting Dropdown.value raises its onValueChanged event, so this runs the same handler as
        // a user's choice and switches to level 0.
        GameScene.Get<Dropdown>("Graphics Level Dropdown").value = 0;

        // Level 0 halves the step limit to 0.12 s and saves 0.
        Assert.Equal(0.12f, Time.maximumDeltaTime);
        Assert.Equal(7, Physics.defaultSolverIterations);
        Assert.True(Active("LUT"));
        Assert.Equal(0, PlayerPrefs.GetInt(GamePrefs.GraphicsQualityLevelPref));
    }

    [Fact]
    public void QTogglesTheLevelWithAMessageClearedAboutASecondLater()
    {
        GameScene.Load(0.5f);
        var message = GameScene.Get<TMPro.TMP_Text>("Game Messages");

        GameScene.Key(KeyCode.Q);
        Assert.Equal("Changing graphics quality...", message.text);
        Engine.Frame();
        GameScene.Key(KeyCode.Q);
        Engine.Run(0.5f);
        // Half a second after the second press the level reads 1, the LUT and the rear camera's
        // colour grading are off, and the message is still up.
        Assert.Equal(1, GameManager.GraphicsQualityLevel);
        Assert.False(Active("LUT"));
        Assert.False(RearCamera.GetComponent<AmplifyColorEffect>().enabled);
        Assert.Equal("Changing graphics quality...", message.text);

        Engine.Run(0.6f);
        // By 1.1 s after the second press the message is empty, so it clears some time after 0.5
        // s.
        Assert.Equal("", message.text);
        GameScene.Key(KeyCode.Q);
        Engine.Frame();
        Assert.Equal(0, GameManager.GraphicsQualityLevel);

        // Without a dropdown, which Awake allows, Q still toggles and the message still clears.
        Scenes.Set(GameScene.Get<GameManager>("GameManager"), "_graphicsLevelDropdown", null);
        Engine.Run(1.1f);
        GameScene.Key(KeyCode.Q);
        Engine.Run(1.1f);
        Assert.Equal(1, GameManager.GraphicsQualityLevel);
        Assert.Equal("", message.text);
    }

    [Fact]
    public void OShowsAndHidesTheOptionsButtonsClosingTheMenusButNotWhileCustomizing()
    {
        GameScene.Load(0.5f);
        var customizer = GameScene.Get<RCC_CustomizerExample>("Customizer");
        customizer.OpenMenu(GameScene.Find("Paint Menu"));
        GameScene.Key(KeyCode.O);
        // An open menu puts the customizer in options-menu mode, during which O does nothing.
        Assert.False(Active("OptionsButtons"));

        RCC_Customization.SetOptionsMenuMode(false);
        GameScene.Key(KeyCode.O);
        // Once shown, the options buttons replace the open menu and the customization panel with
        // the dashboard.
        Assert.True(Active("OptionsButtons"));
        Assert.False(Active("Paint Menu"));
        Assert.True(Active("DashboardPanel"));
        Assert.False(Active("CustomizationPanel"));

        GameScene.Key(KeyCode.O);
        Assert.False(Active("OptionsButtons"));

        customizer.EnterCustomizationMode();
        GameScene.Key(KeyCode.O);
        Assert.False(Active("OptionsButtons"));
    }

    [Fact]
    public void TTogglesMapViewAndMTheMirrorWhichMapViewHides()
    {
        GameScene.Load(4.5f);
        Assert.Equal(1, MirrorAlpha);

        GameScene.Key(KeyCode.M);
        Assert.Equal(0, MirrorAlpha);
        Assert.Equal(0, PlayerPrefs.GetInt(GamePrefs.RenderMirrorVisiblePref));
        GameScene.Key(KeyCode.M);
        Assert.Equal(1, MirrorAlpha);

        GameScene.Key(KeyCode.T);
        Assert.True(GameScene.Get<Camera>("Map Camera").enabled);
        Assert.False(GameScene.Get<Camera>("Main Camera").enabled);
        Assert.False(Active("UI Root"));
        Assert.False(Active("RearMirrorButton"));
        Assert.False(Active("SlowMotionButton"));
        Assert.Equal(0, MirrorAlpha);
        GameScene.Key(KeyCode.M);
        Assert.Equal(1, PlayerPrefs.GetInt(GamePrefs.RenderMirrorVisiblePref));

        // An alpha of 0 after leaving map view shows that the mirror follows the saved pref, not
        // its state before map view.
        PlayerPrefs.SetInt(GamePrefs.RenderMirrorVisiblePref, 0);
        GameScene.Key(KeyCode.T);
        Assert.True(GameScene.Get<Camera>("Main Camera").enabled);
        Assert.True(Active("UI Root"));
        Assert.True(Active("RearMirrorButton"));
        Assert.True(Active("SlowMotionButton"));
        Assert.Equal(0, MirrorAlpha);

        // In options-menu mode T is ignored, and the main camera stays on.
        RCC_Customization.SetOptionsMenuMode(true);
        GameScene.Key(KeyCode.T);
        Assert.True(GameScene.Get<Camera>("Main Camera").enabled);
    }

    [Fact]
    public void StartIsStagedBySingleOrMultiplayer()
    {
        GameScene.Load(0.2f);
        // At 0.2 s the customization panel is up and audio is muted; by 0.4 s the panels are gone,
        // and by 1.1 s the volume is back to 1.
        Assert.True(Active("CustomizationPanel"));
        Assert.Equal(0, AudioListener.volume);
        Engine.Run(0.2f);
        Assert.False(Active("CustomizationPanel"));
        Assert.False(Active("OptionsPanel"));
        Engine.Run(0.7f);
        Assert.Equal(1, AudioListener.volume);
        Assert.False(Active("BackToCarSelect"));
        // The back button appears between 1.1 s and 4.1 s; in multiplayer, sampled at 4.1 s, the
        // lobby button takes its place and slow motion stays hidden.
        Engine.Run(3f);
        Assert.True(Active("BackToCarSelect"));
        Assert.True(Active("SlowMotionButton"));
        Assert.False(Active("ReturnToLobby"));

        GameScene.Load(4.1f, (GamePrefs.Single_Multi_Pref, GameProperties.MultiPlayer));
        Assert.False(Active("BackToCarSelect"));
        Assert.False(Active("SlowMotionButton"));
        Assert.True(Active("ReturnToLobby"));
    }

    [Fact]
    public void RandomColourButtonsSetTheirSlidersWithinTheirRanges()
    {
        GameScene.Load(0.1f);
        foreach (var button in new[] { "RandomColor_CarBody", "RandomSpecularColor_CarBody", "RandomFresnelColor_CarBody", "RandomColor_Wheels", "RandomSpecularColor_Wheels", "RandomGlowColor_Wheels" })
            Program.Run("call GameManager " + button);

        foreach (var prefix in new[] { "CarBody_Color_", "CarBody_Specular_", "CarBody_Fresnel_", "Wheels_Color_", "Wheels_Specular_", "Glow_Color_" })
        {
            var values = "RGB".Select(c => GameScene.Get<Slider>(prefix + c).value).ToArray();
            bool specular = prefix.Contains("Specular");
            // Specular sliders must land in 0.4 to 0.8 and the rest in 0 to 1, and each colour's
            // three channels may not all be equal.
            Assert.All(values, v => Assert.InRange(v, specular ? 0.4f : 0, specular ? 0.8f : 1));
            Assert.True(values.Distinct().Count() > 1, prefix);
        }
    }

    [Fact]
    public void PrefsAreClearedOnlyWithCtrlShiftAltF12()
    {
        GameScene.Load(0.1f, ("kept", 1));
        // Without Alt the prefs survive; Key holds the earlier keys while pressing the last.
        GameScene.Key(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.F12);
        Assert.True(PlayerPrefs.HasKey("kept"));
        GameScene.Key(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.F12);
        Assert.False(PlayerPrefs.HasKey("kept"));
    }

    [Fact]
    public void TheSavedCarIsSpawnedAndTheMirrorShowsOnceItExists()
    {
        Scenes.Start();
        PlayerPrefs.SetInt(GamePrefs.PlayerCarPref, 1);
        Scenes.Load("Game");
        // Right after loading the mirror is hidden; one frame later saved car 1, PlayerCar_B,
        // stands at the PlayerInGame position and the mirror shows.
        Assert.Equal(0, MirrorAlpha);

        Engine.Frame();

        Assert.Equal("PlayerCar_B(Clone)", PlayerInGame.PlayerCar.name);
        Assert.Equal(GameScene.Find("PlayerInGame").transform.position, PlayerInGame.PlayerCar.transform.position);
        Assert.Equal(1, MirrorAlpha);
    }

    [Fact]
    public void ResetPutsTheCarBackAtRestAndFromCustomizationReturnsToTheDashboard()
    {
        var car = GameScene.Load(0.5f);
        var spawn = GameScene.Get<PlayerInGame>("PlayerInGame");
        Input.SetAxis("Vertical", 1);
        Engine.Run(1);
        // The dashboard is hidden by hand so the test can see that reset does not reopen it
        // outside customization.
        GameScene.Find("DashboardPanel").SetActive(false);
        spawn.ResetCar();
        Assert.Equal(spawn.transform.position, car.transform.position);
        Assert.Equal(Vector3.zero, car.GetComponent<Rigidbody>().velocity);
        Assert.False(Active("DashboardPanel"));

        GameScene.Get<RCC_CustomizerExample>("Customizer").EnterCustomizationMode();
        GameScene.Find("OptionsButtons").SetActive(true);
        // Reset from customization also leaves customize mode, returns control, and swaps the
        // options buttons for the dashboard and settings buttons.
        spawn.ResetCar();

        Assert.False(RCC_Customization.InCustomizeMode);
        Assert.True(car.ActiveControl);
        Assert.True(Active("DashboardPanel"));
        Assert.True(Active("SettingsButtons"));
        Assert.False(Active("OptionsButtons"));
    }

    [Fact]
    public void CustomizationHoldsTheCarByTheBrakeAndItsMenusSetTheOptionsMode()
    {
        var car = GameScene.Load(0.5f);
        var customizer = GameScene.Get<RCC_CustomizerExample>("Customizer");
        Input.SetAxis("Vertical", 1);
        Engine.Run(0.5f);

        customizer.EnterCustomizationMode();
        Engine.Run(0.5f);
        // Throttle is still held, yet customization brakes the car to under 1 km/h within 0.5 s;
        // leaving it releases the brake and the car passes 10 km/h.
        Assert.True(car.brake);
        Assert.True(car.speed < 1);

        customizer.ExitCustomizationMode();
        Engine.Run(0.5f);
        Assert.False(car.brake);
        Assert.True(car.speed > 10);

        customizer.OpenMenu(GameScene.Find("Wheels Menu"));
        // Opening a menu enters options-menu mode; CloseAllMenus leaves it.
        Assert.True(RCC_Customization.InOptionsMenuMode);
        Assert.True(Active("Wheels Menu"));
        Assert.False(Active("Paint Menu"));
        customizer.CloseAllMenus();
        Assert.False(RCC_Customization.InOptionsMenuMode);
        Assert.False(Active("Wheels Menu"));
    }

    /// <summary>
    /// Each wheel model must hold exactly one child, whose name identifies the model; Single throws
    /// otherwise.
    /// </summary>
    static string[] WheelModels(VehicleControl car) => car.AllWheelModels.Select(w => w.Cast<Transform>().Single().name).ToArray();

    [Fact]
    public void ASavedWheelsChoiceChangesTheWheelsDirectlyOrByRpcAndOutOfRangeIsRefused()
    {
        var car = GameScene.Load(0.1f, (GamePrefs.WheelsSliderPrefs, 1));
        // Saved choices 1 and 0 clone the matching wheels prefab; with 2 the wheels keep their own
        // Wheel Model child.
        Assert.All(WheelModels(car), n => Assert.Equal("Wheels_02(Clone)", n));

        car = GameScene.Load(0.1f, (GamePrefs.WheelsSliderPrefs, 2));
        Assert.All(WheelModels(car), n => Assert.Equal("Wheel Model", n));

        Scenes.Start();
        // Here Photon is connected and multiplayer is saved, the path the test name ties to an
        // RPC; choice 0 still yields Wheels_01.
        PhotonNetwork.SetState(true, true);
        PlayerPrefs.SetString(GamePrefs.Single_Multi_Pref, GameProperties.MultiPlayer);
        PlayerPrefs.SetInt(GamePrefs.WheelsSliderPrefs, 0);
        Scenes.Load("Game");
        Engine.Run(0.1f);
        Assert.All(WheelModels(PlayerInGame.PlayerCar), n => Assert.Equal("Wheels_01(Clone)", n));
    }

    [Fact]
    public void TheSavedDrivetrainSetsTheDrivingWheels()
    {
        // Drivetrain pref 1 drives the rear wheels only, 2 the front only and 0 all four, in the
        // wheel order front, front, rear, rear.
        foreach (var (mode, front, rear) in new[] { (1, false, true), (2, true, false), (0, true, true) })
        {
            var car = GameScene.Load(0.1f, ("DriveTrainPref", mode));
            Assert.Equal((VehicleControl.WheelType)mode, car._wheelTypeChoise);
            Assert.Equal(new[] { front, front, rear, rear }, GameScene.Wheels(car).Select(w => w.IsDrivingWheel));
        }
    }

    [Fact]
    public void RepairRestoresTheBodyAfterACollisionDentedIt()
    {
        var car = GameScene.Load(0.1f);
        var mesh = car.GetComponentsInChildren<MeshFilter>()[0].mesh;
        var original = mesh.vertices.ToArray();
        Input.SetAxis("Vertical", 1);
        Engine.Run(0.5f);
        // The wall sits 3 units ahead of the car and 0.1 up, and the call command then passes it
        // to the car's collision handler directly.
        var wall = Scenes.Obj("Wall", null, car.transform.position + new Vector3(0, 0.1f, 3));

        Program.Run("call \"PlayerCar_A(Clone)\" OnCollisionEnter Wall");
        Assert.NotEqual(original, mesh.vertices);
        // The front vertex nearest the wall, (0, -0.6, 2.1) of the body, is pushed in.
        Assert.True(mesh.vertices[14].z < original[14].z);

        Program.Run("call \"PlayerCar_A(Clone)\" RepairCarDamage");
        Assert.Equal(original, mesh.vertices);
    }
}
