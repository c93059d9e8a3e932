using System;
using System.IO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ComponentTests : IDisposable
{
    readonly TextWriter stdout = Console.Out;
    readonly StringWriter log = new StringWriter();

    public ComponentTests() { Engine.Reset(); Console.SetOut(log); }
    public void Dispose() { Console.SetOut(stdout); Screen.fullScreen = true; }

    /// <summary>
    /// A bare object whose transform only serves as a pose for a script to read.
    /// </summary>
    static Transform At(Vector3 p, Quaternion r) { var t = new GameObject("t").transform; t.SetPositionAndRotation(p, r); return t; }

    // Looking straight down, with up along +X so a forward taken from it differs from the default.
    static Quaternion Down => Quaternion.LookRotation(Vector3.down, new Vector3(1, 0, 0));

    static BoxCollider Box(Vector3 c, Vector3 size)
    {
        var b = new GameObject("box").AddComponent<BoxCollider>();
        b.transform.position = c;
        b.size = size;
        return b;
    }

    static Renderer Rend(GameObject g) { var r = g.AddComponent<Renderer>(); r.sharedMaterial = new Material("m"); return r; }

    /// <summary>
    /// Every key in keys changes before the single frame runs, so scripts see the whole change at
    /// once.
    /// </summary>
    static void Keys(bool down, params KeyCode[] keys)
    {
        foreach (var k in keys) Input.SetKey(k, down);
        Engine.Frame();
    }

    /// <summary>
    /// Compares within 0.001 in distance, since positions come out of rotations and float
    /// arithmetic.
    /// </summary>
    static void Near(Vector3 e, Vector3 a) => Assert.True(Vector3.Distance(e, a) < 1e-3f, $"expected {e}, got {a}");

    [Fact]
    public void ControlProbe_MirrorsCharacterAcrossRotatedPlane()
    {
        var p = new GameObject("probe").AddComponent<ControlProbe>();
        p.plane = At(new Vector3(1, 0, 2), Quaternion.Euler(0, 90, 0)); // local z is world +X
        p.character = At(new Vector3(3, 1, 5), Quaternion.identity);
        Engine.Frame();
        // The plane lies at x = 1, so the character at x = 3 is mirrored to 2 * 1 - 3 = -1, while
        // y and z stay 1 and 5.
        Near(new Vector3(-1, 1, 5), p.transform.position);
    }

    static DragMouseOrbit Orbit()
    {
        var g = new GameObject("cam");
        g.AddComponent<Camera>();
        var o = g.AddComponent<DragMouseOrbit>();
        o.target = new GameObject("target").transform;
        Input.mousePosition = new Vector3(960, 540, 0);
        return o;
    }

    static float Dist(DragMouseOrbit o) => Vector3.Distance(o.transform.position, o.target.position);

    [Fact]
    public void DragMouseOrbit_DragTurnsAndScrollZoomsWithinLimits()
    {
        var o = Orbit();
        Engine.Frame();
        Input.SetMouseButton(true);
        Input.SetAxis("Mouse X", 1);
        Engine.Frame();
        Assert.Equal(2.25f, o.transform.eulerAngles.y, 2); // 5 * 1 * 4.5 * 0.1
        Input.SetMouseButton(false);
        // A scroll of 10 either way is far beyond the range, so 3.5 here and 6 below are the
        // nearest and farthest distances the orbit allows from its start at 4.5.
        Input.SetAxis("Mouse ScrollWheel", 10);
        Engine.Frame();
        Assert.Equal(3.5f, Dist(o), 3);
        Input.SetAxis("Mouse ScrollWheel", -10);
        Engine.Frame();
        Assert.Equal(6f, Dist(o), 3);
    }

    [Fact]
    public void DragMouseOrbit_ObstaclePullsCameraIn()
    {
        var o = Orbit();
        Engine.Frame();
        Assert.Equal(4.5f, Dist(o), 3);
        Box(new Vector3(0, 0, -2), new Vector3(4, 4, 1)); // near face 1.5 from the target
        Engine.Frame();
        Assert.InRange(Dist(o), 1.45f, 1.55f);
        // A second frame must keep the camera pulled in rather than letting it spring back out to
        // 4.5.
        Engine.Frame();
        Assert.InRange(Dist(o), 1.45f, 1.55f);
    }

    [Fact]
    public void OcclusionShadowAlpha_HitAt02GivesHalfAlphaOnInstance()
    {
        var g = new GameObject("proj");
        var pr = g.AddComponent<Projector>();
        var m = pr.material = new Material("shadow");
        g.AddComponent<OcclusionShadowAlpha>().RaycastOriginOcclusion = At(Vector3.zero, Quaternion.identity);
        // The box spans z 0.2 to 1.2, so a ray forward from the origin meets its near face at 0.2.
        Box(new Vector3(0, 0, 0.7f), Vector3.one);
        Engine.Run(0.1f);
        // The projector must hold a new copy with the value: Projector.material is a plain field,
        // and m itself stays at 0.
        Assert.Equal(0.5f, pr.material.GetFloat("_Alpha"), 3);
        Assert.Equal(0f, m.GetFloat("_Alpha"));
    }

    [Fact]
    public void ProjectorSunRotation_HoversAboveTargetLookingDown()
    {
        var g = new GameObject("proj");
        var pr = g.AddComponent<Projector>();
        pr.material = new Material("shadow");
        var s = g.AddComponent<ProjectorSunRotation>();
        s.ProjectorTarget = At(new Vector3(2, 1, 3), Quaternion.Euler(0, 90, 0));
        s.RaycastOriginMain = At(new Vector3(0, 10, 0), Quaternion.identity);
        Box(new Vector3(0, 4.5f, 0), new Vector3(10, 1, 10)); // top 5 below the ray origin
        Engine.Run(0.1f);
        // x and z follow the target, forward points straight down, and up follows the target's
        // forward, which is world +X after its 90 degree turn.
        Near(new Vector3(2, 4, 3), g.transform.position);
        Near(Vector3.down, g.transform.forward);
        Near(s.ProjectorTarget.forward, g.transform.up);
        Assert.Equal(0.5f, pr.material.GetFloat("_Alpha"), 3);
    }

    [Fact]
    public void RaycastShadowPlayer_SitsOnHitAndHidesOnMiss()
    {
        var g = new GameObject("shadow");
        var r = Rend(g);
        var s = g.AddComponent<RaycastShadowPlayer>();
        s.carTransform = At(Vector3.zero, Quaternion.Euler(0, 90, 0));
        // Down looks along -Y from (1, 2, 3), so the ray meets the ground's top at y = 0 after 2
        // units.
        s.RaycastOriginOcclusion = At(new Vector3(1, 2, 3), Down);
        var ground = Box(new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
        Engine.Run(0.1f);
        // The shadow sits 0.08 above the hit point and turns to the car's forward.
        Near(new Vector3(1, 0.08f, 3), g.transform.position);
        Near(s.carTransform.forward, g.transform.forward);
        Assert.Equal(0.5f, r.sharedMaterial.GetFloat("_Alpha"), 3);
        // With the only box disabled the ray misses, and the alpha must fall back to 0.
        ground.enabled = false;
        Engine.Run(0.1f);
        Assert.Equal(0f, r.sharedMaterial.GetFloat("_Alpha"));
    }

    [Fact]
    public void RemoteCarShadow_SitsOnHit()
    {
        var g = new GameObject("shadow");
        var r = Rend(g);
        var s = g.AddComponent<RemoteCarShadow>();
        s.RaycastOriginMain = At(new Vector3(1, 2, 3), Down);
        Box(new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
        Engine.Frame();
        // This shadow sits 0.06 above the ground.
        Near(new Vector3(1, 0.06f, 3), g.transform.position);
        // The up of Down is world +X, so this shows the shadow takes the origin's up rather than a
        // default direction.
        Near(s.RaycastOriginMain.up, g.transform.forward);
        Assert.Equal(0.5f, r.sharedMaterial.GetFloat("_Alpha"), 3);
    }

    [Fact]
    public void FindAllObjectsByName_CityMakerOnlyUnlessAskedForWholeScene()
    {
        var city = new GameObject("City-Maker");
        var a = new GameObject("Lamp");
        a.transform.SetParent(city.transform);
        a.SetActive(false);
        var b = new GameObject("Lamp");
        b.transform.SetParent(a.transform);
        var c = new GameObject("Lamp");
        // a and b are found though a is inactive, because both sit under City-Maker; c at the root
        // is found only when the whole scene is searched.
        Assert.Equal(new[] { a, b }, SearchUtility.FindAllObjectsByName("Lamp"));
        Assert.Equal(new[] { a, b, c }, SearchUtility.FindAllObjectsByName("Lamp", false));
    }

    [Fact]
    public void WaterSample_WrapsWaveOffsetOnSharedMaterial()
    {
        var g = new GameObject("water");
        var m = Rend(g).sharedMaterial;
        float[] v = { 19, 9, -16, -7 };
        m.SetVector("WaveSpeed", new Vector4(v[0], v[1], v[2], v[3]));
        m.SetFloat("_WaveScale", 2);
        g.AddComponent<WaterSample>();
        Engine.Run(1);
        var o = m.GetVector("_WaveOffset");
        // The expected offset is the fractional part of speed * time / 20 * scale, kept in 0..1
        // for negative speeds too: with k = 0.1, -16 gives -1.6 - (-2) = 0.4.
        float k = Time.time / 20 * 2;
        float[] got = { o.x, o.y, o.z, o.w };
        for (int i = 0; i < 4; i++) Assert.Equal(v[i] * k - (float)Math.Floor(v[i] * k), got[i], 4);
    }

    [Fact]
    public void EquipItems_EquipsKnownIdsThenRemovesItself()
    {
        var db = new GameObject("db").AddComponent<InvDatabase>();
        var sword = new InvBaseItem { id16 = 1, slot = InvBaseItem.Slot.Weapon, minItemLevel = 3, maxItemLevel = 4 };
        var boots = new InvBaseItem { id16 = 2, slot = InvBaseItem.Slot.Boots };
        db.items.AddRange(new[] { sword, boots });
        var g = new GameObject("player");
        // Id 99 matches no item in the database, so it must be reported in the log and skipped.
        g.AddComponent<EquipItems>().itemIDs = new[] { 1, 2, 99 };
        Engine.Frame();
        // The script must have added an InvEquipment itself, since the test never adds one.
        var eq = g.GetComponent<InvEquipment>().equippedItems;
        Assert.Same(sword, eq[(int)InvBaseItem.Slot.Weapon].baseItem);
        Assert.InRange(eq[(int)InvBaseItem.Slot.Weapon].itemLevel, 3, 4);
        Assert.Same(boots, eq[(int)InvBaseItem.Slot.Boots].baseItem);
        Assert.Contains("Can't resolve the item ID of 99", log.ToString());
        // After one frame the script has removed itself from the object.
        Assert.Null(g.GetComponent<EquipItems>());
    }

    [Fact]
    public void EquipRandomItem_OnClickEquipsFromFirstDatabase()
    {
        var shield = new InvBaseItem { slot = InvBaseItem.Slot.Shield, minItemLevel = 7, maxItemLevel = 9 };
        new GameObject("db1").AddComponent<InvDatabase>().items.Add(shield);
        // Only the shield of the first database may be equipped; the weapon in db2 must never be
        // chosen.
        new GameObject("db2").AddComponent<InvDatabase>().items.Add(new InvBaseItem { slot = InvBaseItem.Slot.Weapon });
        var g = new GameObject("player");
        var eq = g.AddComponent<InvEquipment>();
        g.AddComponent<EquipRandomItem>().equipment = eq;
        // SendMessage reaches OnClick even when that method is private.
        g.SendMessage("OnClick");
        var item = Assert.Single(eq.equippedItems, i => i != null);
        Assert.Same(shield, item.baseItem);
        Assert.InRange(item.itemLevel, 7, 9);
    }

    [Fact]
    public void SplashManager_ShowsButtonsAfter2sAndLoadsShowroomOnce()
    {
        int loads = 0;
        // Counts each build of the CarShowroom scene.
        Engine.SceneBuilders["CarShowroom"] = () => loads++;
        var buttons = new GameObject("buttons");
        var text = new GameObject("text");
        var g = new GameObject("splash");
        // The object is inactive while its fields are set, so the script does not start before
        // SetActive(true).
        g.SetActive(false);
        var s = g.AddComponent<SplashManager>();
        Scenes.Set(s, "playButtons", buttons);
        Scenes.Set(s, "loadingTextGo", text);
        g.SetActive(true);
        // At 1.9 seconds nothing is shown yet; after 2.1 the buttons must be.
        Engine.Run(1.9f);
        Assert.False(buttons.activeSelf || text.activeSelf);
        Engine.Run(0.2f);
        Assert.True(buttons.activeSelf);
        // Three clicks must show the loading text but load the scene only once.
        for (int i = 0; i < 3; i++) s.Call_LoadLevelCarShowroom();
        Assert.True(text.activeSelf);
        Engine.Run(0.5f);
        Assert.Equal(1, loads);
        Assert.Equal("CarShowroom", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LobbyManager_SetsTargetFrameRate60()
    {
        // Starting from 30 proves the 60 comes from the script.
        Application.targetFrameRate = 30;
        new GameObject("lobby").AddComponent<LobbyManager>();
        Assert.Equal(60, Application.targetFrameRate);
    }

    [Fact]
    public void ShowroomManager_SinglePlayerDisconnectEscAndPrefsReset()
    {
        PhotonNetwork.SetState(true, false);
        Screen.fullScreen = true;
        new GameObject("showroom").AddComponent<ShowroomManager>();
        Assert.Equal(GameProperties.SinglePlayer, PlayerPrefs.GetString(GamePrefs.Single_Multi_Pref));
        Assert.False(PhotonNetwork.IsConnected);
        Assert.Contains("Disconnected from Photon.(CarShowroom)", log.ToString());

        // Fullscreen flips when Escape is released, not when it is pressed.
        Keys(true, KeyCode.Escape);
        Assert.True(Screen.fullScreen);
        Keys(false, KeyCode.Escape);
        Assert.False(Screen.fullScreen);

        // The prefs reset only when F12 is released while both Ctrl and Shift are held; each of
        // the first two releases lacks one of them.
        Keys(true, KeyCode.LeftShift, KeyCode.F12);
        Keys(false, KeyCode.F12); // without Ctrl
        Keys(false, KeyCode.LeftShift);
        Keys(true, KeyCode.LeftControl, KeyCode.F12);
        Keys(false, KeyCode.F12); // without Shift
        // Ctrl is still held from before, so this release of F12 has both keys and deletes the
        // pref.
        Keys(true, KeyCode.LeftShift, KeyCode.F12);
        Assert.True(PlayerPrefs.HasKey(GamePrefs.Single_Multi_Pref));
        Keys(false, KeyCode.F12);
        Assert.False(PlayerPrefs.HasKey(GamePrefs.Single_Multi_Pref));
    }
}
