/*
 * Builds in code the scenes and prefabs the game loads by name. Start resets the engine and the
 * static car and wheel lists, registers one builder delegate per scene name in
 * Engine.SceneBuilders, creates the car and wheel prefabs and the brake particle asset, then loads
 * Splash. Each builder creates objects with Obj and Box, adds components and wires their
 * references, using Set for private fields the way serialized fields are filled in. Car builds a
 * complete vehicle inactive; it serves both the player car prefabs and, in a room, the other
 * player's car in Game. Load requests a scene and runs one frame so the scene is in place when it
 * returns.
 */
using System.Collections.Generic;
using System.Reflection;
using FastShadowReceiver;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: the scenes a Unity project would hold, built from the project's components, and
/// the prefabs it would keep under Resources.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The brake particle asset made in Start; every car built after that shares it as its brake
    /// particle prefab, so Car must not run before Start sets it.
    /// </summary>
    static GameObject brakeParticles;

    /// <summary>
    /// A fresh engine with the scenes and prefabs registered and Splash loaded, as a build starts.
    /// </summary>
    public static void Start()
    {
        // The static car and wheel lists are cleared too, so GameManager.Awake loads them again
        // for this run instead of keeping objects from an earlier one.
        Engine.Reset();
        LoadPlayerCars.PlayerCars = null;
        LoadPlayerCars.ChangableWheels = null;
        // Keys are the names SceneManager.LoadScene is called with; Lobby is built inline with
        // only its manager.
        Engine.SceneBuilders["Splash"] = BuildSplash;
        Engine.SceneBuilders["CarShowroom"] = BuildShowroom;
        Engine.SceneBuilders["Lobby"] = () => Obj("LobbyManager").AddComponent<LobbyManager>();
        Engine.SceneBuilders["Game"] = BuildGame;
        brakeParticles = Obj("Brake Particles");
        brakeParticles.AddComponent<ParticleSystem>();
        Engine.MakeAsset(brakeParticles);
        // Both player cars are the local player's (mine is true) and differ only in power, 400 and
        // 450.
        Prefab("PlayerCarPrefabs", Car("PlayerCar_A", 400, true));
        Prefab("PlayerCarPrefabs", Car("PlayerCar_B", 450, true));
        for (int i = 1; i <= 2; i++)
        {
            // Gives "Wheels_01" and "Wheels_02", each with its own rim material.
            var wheel = Obj("Wheels_0" + i);
            wheel.AddComponent<Renderer>().sharedMaterial = new Material("Rim " + i);
            Prefab("ChangableWheels", wheel);
        }
        // Splash is loaded last, once every builder and prefab it may need is registered.
        Load("Splash");
    }

    static void Prefab(string path, GameObject go)
    {
        Resources.Add(path, go);
        // Car returns its objects inactive; they are activated here, after being added to
        // Resources.
        go.SetActive(true);
    }

    /// <summary>
    /// Loads a scene: it takes effect at the end of the frame this runs.
    /// </summary>
    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // The frame lets the requested load take effect before Load returns, so the next command
        // sees the new scene.
        Engine.Frame();
    }

    /// <summary>
    /// Sets a field, public or serialized private, as the editor would.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // GetField with NonPublic does not return private fields declared by base classes, so each
        // type up the chain is searched in turn.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) { f.SetValue(target, value); return; }
        }
        // Neither the type nor any base declares the field.
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

    public static GameObject Obj(string name, Transform parent = null, Vector3 position = default)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        // The position is local; with no parent it equals the world position.
        go.transform.localPosition = position;
        return go;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, Transform parent = null)
    {
        var go = Obj(name, parent, position);
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>
    /// A child that looks straight down, the origin of a shadow's ray.
    /// </summary>
    static Transform DownRay(Transform parent, float height)
    {
        var ray = Obj("Shadow Ray", parent, new Vector3(0, height, 0)).transform;
        // The ray's forward axis points straight down, and its up axis points along world forward.
        ray.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
        return ray;
    }

    /// <summary>
    /// A new material on each call, so no two shadows share one, each with _Alpha set to 0.6.
    /// </summary>
    static Material ShadowMaterial() { var m = new Material("Shadow"); m.SetFloat("_Alpha", 0.6f); return m; }

    static void BuildSplash()
    {
        var manager = Obj("SplashManager").AddComponent<SplashManager>();
        // Splash's references are private fields, so they are filled in by name.
        Set(manager, "playButtons", Obj("Play Buttons"));
        var loading = Obj("Loading Text");
        loading.AddComponent<TMP_Text>().text = "Loading...";
        Set(manager, "loadingTextGo", loading);
    }

    static void BuildShowroom()
    {
        Obj("ShowroomManager").AddComponent<ShowroomManager>();
        // Centre at y = -0.5 and 1 high, so the top face lies at y = 0; the Street tag matches the
        // tag of the cars' ground setting.
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40)).tag = "Street";
        var car = Obj("Showroom Car").transform;
        Obj("Body", car, new Vector3(0, 0.7f, 0)).AddComponent<Renderer>().sharedMaterial = new Material("Car Paint");

        var camera = Obj("Main Camera", null, new Vector3(0, 1.5f, -4.5f));
        camera.AddComponent<Camera>();
        camera.AddComponent<DragMouseOrbit>().target = car;

        var playerShadow = Obj("Player Shadow");
        playerShadow.AddComponent<Renderer>().sharedMaterial = ShadowMaterial();
        var raycastShadow = playerShadow.AddComponent<RaycastShadowPlayer>();
        raycastShadow.carTransform = car;
        // The player shadow's ray starts 1 unit above the car; the sun and remote shadows below
        // use heights 2 and 3.
        raycastShadow.RaycastOriginOcclusion = DownRay(car, 1);

        var sun = Obj("Sun Shadow Projector");
        sun.AddComponent<Projector>().material = ShadowMaterial();
        var sunRotation = sun.AddComponent<ProjectorSunRotation>();
        sunRotation.ProjectorTarget = car;
        sunRotation.RaycastOriginMain = DownRay(car, 2);

        var occlusion = Obj("Occlusion Shadow Projector", null, new Vector3(0, 0.1f, 0));
        occlusion.AddComponent<Projector>().material = ShadowMaterial();
        // The occlusion ray starts at the projector's own position, 0.1 above the floor.
        occlusion.AddComponent<OcclusionShadowAlpha>().RaycastOriginOcclusion = DownRay(occlusion.transform, 0);

        var remote = Obj("Remote Car Shadow");
        remote.AddComponent<Renderer>().sharedMaterial = ShadowMaterial();
        var remoteShadow = remote.AddComponent<RemoteCarShadow>();
        remoteShadow.carTransform = car;
        remoteShadow.RaycastOriginMain = DownRay(car, 3);

        var water = Obj("Water", null, new Vector3(0, -0.2f, 30));
        var waterMaterial = new Material("Water");
        waterMaterial.SetVector("WaveSpeed", new Vector4(9, 4.5f, -8, -3.5f));
        waterMaterial.SetFloat("_WaveScale", 0.1f);
        water.AddComponent<Renderer>().sharedMaterial = waterMaterial;
        water.AddComponent<WaterSample>();

        var mirror = Obj("Mirror Plane", null, new Vector3(0, 0, 10));
        // The mirror stands 10 units ahead, turned 30 degrees about the vertical axis.
        mirror.transform.rotation = Quaternion.Euler(0, 30, 0);
        var probe = Obj("Reflection Probe").AddComponent<ControlProbe>();
        probe.plane = mirror.transform;
        probe.character = car;

        var database = Obj("Item Database").AddComponent<InvDatabase>();
        string[] names = { "Sport Rims", "Spoiler", "Neon Kit" };
        for (int i = 0; i < names.Length; i++)
            database.items.Add(new InvBaseItem { id16 = i, name = names[i], slot = (InvBaseItem.Slot)(i + 1), minItemLevel = 1, maxItemLevel = 10 * (i + 1) });
        var garage = Obj("Garage Equipment");
        // The garage starts with ids 0 and 2, Sport Rims and Neon Kit.
        garage.AddComponent<EquipItems>().itemIDs = new[] { 0, 2 };
        // The button's equipment is the InvEquipment on the garage object, which also holds the
        // starting items.
        Obj("Random Item Button").AddComponent<EquipRandomItem>().equipment = garage.AddComponent<InvEquipment>();
    }

    /// <summary>
    /// Each name is a field of GameManager that BuildGame fills with a Slider under the
    /// customization panel; a name GameManager lacks makes Set throw.
    /// </summary>
    static readonly string[] sliderNames =
    {
        "CarBody_Color_R", "CarBody_Color_G", "CarBody_Color_B", "CarBody_Metallic", "CarBody_Smoothness",
        "CarBody_Specular_R", "CarBody_Specular_G", "CarBody_Specular_B", "CarBody_ReflGloss",
        "CarBody_Fresnel_R", "CarBody_Fresnel_G", "CarBody_Fresnel_B", "CarBody_FresnelPower",
        "Wheels_Color_R", "Wheels_Color_G", "Wheels_Color_B", "Wheels_Smoothness",
        "Wheels_Specular_R", "Wheels_Specular_G", "Wheels_Specular_B", "Specular_Smoothness",
        "Glow_Color_R", "Glow_Color_G", "Glow_Color_B", "Glow_Alpha"
    };

    static void BuildGame()
    {
        var manager = Obj("GameManager").AddComponent<GameManager>();
        var spawn = Obj("PlayerInGame", null, new Vector3(0, 0, 0));
        // The spawn point sits at the origin, on the street's top face.
        Set(manager, "_playerInGame", spawn.AddComponent<PlayerInGame>());

        var mainCamera = Obj("Main Camera", null, new Vector3(0, 2, -6));
        mainCamera.AddComponent<AmplifyColorEffect>();
        Set(manager, "_mainCamera", mainCamera.AddComponent<Camera>());
        Set(manager, "mapCamera", Obj("Map Camera", null, new Vector3(0, 120, 0)).AddComponent<Camera>());
        Set(manager, "UiRoot", Obj("UI Root"));
        Set(manager, "ChangeLUTTex", Obj("LUT"));

        var canvas = Obj("Canvas").transform;
        var ui = new UiCanvasFields();
        // Each public field of UiCanvasFields gets a child of Canvas named after the field; fields
        // ending in "Panel" also get a CanvasGroup.
        foreach (var field in typeof(UiCanvasFields).GetFields())
        {
            var go = Obj(field.Name, canvas);
            if (field.Name.EndsWith("Panel")) go.AddComponent<CanvasGroup>();
            field.SetValue(ui, go);
        }
        // These two objects start hidden.
        ui.OptionsButtons.SetActive(false);
        ui.ReturnToLobby.SetActive(false);
        Set(manager, "_uiCanvasFields", ui);
        manager.GameMessagesTxt = Obj("Game Messages", canvas).AddComponent<TMP_Text>();
        manager.meshTree = new MeshTreeBase();
        foreach (var name in sliderNames)
            Set(manager, name, Obj(name, ui.CustomizationPanel.transform).AddComponent<Slider>());
        Set(manager, "_graphicsLevelDropdown", Obj("Graphics Level Dropdown", ui.OptionsPanel.transform).AddComponent<Dropdown>());

        var customizer = Obj("Customizer").AddComponent<RCC_CustomizerExample>();
        // The three menus start closed; the customizer's OpenMenu activates one at a time.
        customizer.menus = new[] { Obj("Paint Menu", canvas), Obj("Wheels Menu", canvas), Obj("Upgrade Menu", canvas) };
        foreach (var menu in customizer.menus) menu.SetActive(false);
        Set(manager, "rcc_CustomizerExample", customizer);

        var rearView = Obj("Rear View Canvas");
        rearView.AddComponent<RearViewCanvas>();
        var group = Obj("Rear View Group", rearView.transform);
        Set(manager, "_rearViewCanvasGroup", group.AddComponent<CanvasGroup>());
        manager.RearView_RawImage = Obj("Rear View Image", group.transform).AddComponent<RawImage>();

        // 200 wide and 20000 long with its top at y = 0, centred on the spawn point.
        var street = Box("Street", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 20000));
        street.tag = "Street";
        manager.meshTransform = street.transform;
        var city = Obj("City-Maker", null, new Vector3(60, 0, 0)).transform;
        // Positions are local to the city root at x = 60, so the buildings stand at world (60, 10,
        // 40) and (60, 10, 80).
        Box("Building", new Vector3(0, 10, 40), new Vector3(20, 20, 20), city);
        Box("Building", new Vector3(0, 10, 80), new Vector3(20, 20, 20), city);

        // In a room, the other player's car stands beside the spawn point, driven by its owner.
        if (PhotonNetwork.InRoom)
        {
            // Same power as the first player car, with mine false so it is not the local player's.
            var remote = Car("RemoteCar", 400, false);
            remote.transform.position = spawn.transform.position + new Vector3(4, 0, 0);
            // Moves 3 m/s along z, 4 units to the right of the spawn point.
            remote.GetComponent<PhotonRigidbodyView>().networkVelocity = new Vector3(0, 0, 3);
            // Car returns the root inactive, so the remote car must be activated here.
            remote.SetActive(true);
        }
    }

    /// <summary>
    /// A car with everything VehicleControl reads, built inactive; mine is false for another
    /// player's car.
    /// </summary>
    public static GameObject Car(string name, float power, bool mine)
    {
        var root = Obj(name);
        // Inactive from the start, so under Unity's rules no component's Awake runs until the
        // caller activates the car with all fields set.
        root.SetActive(false);
        var t = root.transform;
        root.AddComponent<Rigidbody>().mass = 1500;
        root.AddComponent<PhotonView>().IsMine = mine;
        root.AddComponent<PhotonTransformView>();
        root.AddComponent<PhotonRigidbodyView>();
        var vehicle = root.AddComponent<VehicleControl>();
        var damage = root.AddComponent<PlayerCar_MeshDamage>();

        var body = Obj("Body", t, new Vector3(0, 0.7f, 0));
        var mesh = new Mesh("Car Body");
        var vertices = new List<Vector3>();
        // A box of 3 by 2 by 5 points, 30 vertices around the body's origin, spanning 1.8 wide,
        // 1.2 high and 4.2 long; since it is centred on the origin, the damage code's push along
        // each vertex's direction moves points inward.
        for (int x = -1; x <= 1; x++) for (int y = -1; y <= 1; y += 2) for (int z = -2; z <= 2; z++)
            vertices.Add(new Vector3(x * 0.9f, y * 0.6f, z * 1.05f));
        mesh.vertices = vertices.ToArray();
        // The damage component dents and repairs this filter's mesh.
        damage.bodyMeshes = new[] { body.AddComponent<MeshFilter>() };
        damage.bodyMeshes[0].sharedMesh = mesh;
        var bodyRenderer = body.AddComponent<Renderer>();
        bodyRenderer.sharedMaterial = new Material("Car Paint");
        bodyRenderer.localBounds = new Bounds(Vector3.zero, new Vector3(1.8f, 1.4f, 4.2f));
        body.AddComponent<LightProbeProxyVolume>();
        // The car body field is private, so it is set by name like the brake, disc, taillight and
        // shadow fields below.
        Set(vehicle, "_carBody", new VehicleControl.CarBody { carBody = body.transform });

        var wheels = new VehicleControl.ConnectWheel();
        // Each wheel is an empty pivot with a single "Wheel Model" child carrying the rim
        // renderer.
        Transform Wheel(string wheelName, float x, float y, float z)
        {
            var wheel = Obj(wheelName, t, new Vector3(x, y, z));
            Obj("Wheel Model", wheel.transform).AddComponent<Renderer>().sharedMaterial = new Material("Rim");
            return wheel.transform;
        }
        // Front axle at z = 1.3, rear at -1.3, track ±0.8; rear pivots sit 0.02 higher.
        wheels.frontLeft = Wheel("FrontLeft", -0.8f, 0.365f, 1.3f);
        wheels.frontRight = Wheel("FrontRight", 0.8f, 0.365f, 1.3f);
        wheels.rearLeft = Wheel("RearLeft", -0.8f, 0.385f, -1.3f);
        wheels.rearRight = Wheel("RearRight", 0.8f, 0.385f, -1.3f);
        vehicle.carWheels = new VehicleControl.CarWheels { wheels = wheels, setting = new VehicleControl.WheelSetting() };

        // An empty child used as a placement point.
        Transform Part(string partName) => Obj(partName, t).transform;
        Set(vehicle, "carBrakes", new VehicleControl.CarBrakes { brake_L_Tsf = Part("Brake_L"), brake_R_Tsf = Part("Brake_R"), brakeRL_Tsf = Part("Brake_RL"), brakeRR_Tsf = Part("Brake_RR") });
        Set(vehicle, "brakeDiscs", new VehicleControl.BrakeDiscs { brake_disc_L = Part("Disc_L"), brake_disc_R = Part("Disc_R"), brake_discRL = Part("Disc_RL"), brake_discRR = Part("Disc_RR") });

        var taillights = Obj("Taillights", t).AddComponent<Renderer>();
        taillights.sharedMaterial = new Material("Taillights");
        Set(vehicle, "_taillights", new VehicleControl.Taillights { taillightsRend = taillights });
        vehicle.carLights = new VehicleControl.CarLights { reverseLights = new List<Light> { Obj("Reverse Light L", t).AddComponent<Light>(), Obj("Reverse Light R", t).AddComponent<Light>() } };
        vehicle.carSounds = new VehicleControl.CarSounds { nitro = Obj("Nitro Sound", t).AddComponent<AudioSource>(), switchGear = Obj("Gear Sound", t).AddComponent<AudioSource>() };
        vehicle.carParticles = new VehicleControl.CarParticles
        {
            brakeParticlePerfab = brakeParticles,
            shiftParticles = new List<ParticleSystem> { Obj("Nitro Flame L", t).AddComponent<ParticleSystem>(), Obj("Nitro Flame R", t).AddComponent<ParticleSystem>() }
        };
        vehicle.carSetting = new VehicleControl.CarSetting
        {
            carPower = power,
            carSteer = Part("Steering Wheel"),
            cameraSwitchView = new List<Transform>(),
            hitGround = new[] { new VehicleControl.HitGround { grounded = true, tag = "Street", brakeSound = new AudioClip("Skid"), groundSound = new AudioClip("Road"), brakeColor = new Color(0.5f, 0.5f, 0.5f, 0.4f) } }
        };

        var shadow = Obj("Stunt Shadow", t);
        shadow.AddComponent<Renderer>().sharedMaterial = ShadowMaterial();
        var raycastShadow = shadow.AddComponent<RaycastShadowPlayer>();
        raycastShadow.carTransform = t;
        raycastShadow.RaycastOriginOcclusion = DownRay(t, 1);
        // The stunt shadow starts hidden; the vehicle holds it through the private field set
        // below.
        shadow.SetActive(false);
        Set(vehicle, "_stuntObjects_Shadow", shadow);

        var engineSound = Obj("Engine Sound", t);
        engineSound.AddComponent<RealisticEngineSound>();
        engineSound.AddComponent<SoldaTec.RCK_RES2>();
        // The only Camera in the car, so PlayerInGame, which takes the first Camera among the
        // spawned car's children, uses it as the rear view camera.
        var rearCamera = Obj("Rear View Camera", t, new Vector3(0, 1.2f, -0.5f));
        rearCamera.AddComponent<Camera>();
        rearCamera.AddComponent<AmplifyColorEffect>();
        return root;
    }
}
