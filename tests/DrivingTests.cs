/*
 * Drives the player's car with scripted input and checks the wheels, gears, lights, nitro,
 * particles, engine sound and network behaviour that follow. Each test starts a fresh Game scene
 * through GameScene.Load, Drive or Room. It then sets axes or keys on Input, advances time with
 * Engine.Run or Engine.Frame, and asserts on the car's fields, its private wheel array read by
 * reflection and its engine sound. An axis set once stays in effect, so later steps of a test
 * build on the input of earlier ones.
 */
using Photon.Pun;
using SoldaTec;
using UnityEngine;
using Xunit;

/// <summary>
/// Driving with VehicleControl and RCK_RES2, on the player's car in the example's Game scene.
/// </summary>
public class DrivingTests
{
    /// <summary>
    /// Exact expected taillight emission colours: Red while braking or reversing, Dark otherwise.
    /// </summary>
    static readonly Color Red = new Color(0.8f, 0, 0, 1), Dark = new Color(0, 0, 0, 1);

    static Color Tail(VehicleControl car) =>
        car.transform.Find("Taillights").GetComponent<Renderer>().sharedMaterial.GetColor("_EmissionColor");

    /// <summary>
    /// A car with no RealisticEngineSound child throws IndexOutOfRangeException here.
    /// </summary>
    static RealisticEngineSound Res(VehicleControl car) => car.GetComponentsInChildren<RealisticEngineSound>()[0];

    /// <summary>At rest after a second, then full throttle for the given time.</summary>
    static VehicleControl Drive(float seconds)
    {
        var car = GameScene.Load(1);
        // Throttle stays at full after return, so callers brake, reverse or boost with the pedal
        // still down.
        Input.SetAxis("Vertical", 1);
        Engine.Run(seconds);
        return car;
    }

    /// <summary>The Game scene in a Photon room, with another player's RemoteCar.</summary>
    static VehicleControl Room(float seconds)
    {
        // GameScene.Load resets Photon to disconnected, so the connected state is set after it and
        // Game is loaded again to start with both the multiplayer pref and the connection.
        GameScene.Load(0, (GamePrefs.Single_Multi_Pref, GameProperties.MultiPlayer));
        PhotonNetwork.SetState(true, true);
        Scenes.Load("Game");
        Engine.Run(seconds);
        return PlayerInGame.PlayerCar;
    }

    static void FrameUntilGear(VehicleControl car, int gear)
    {
        // At most 30 single frames, stopping on the frame of the shift, so a shift that never
        // comes fails the assertion below instead of hanging.
        for (int i = 0; i < 30 && car.currentGear != gear; i++) Engine.Frame();
        Assert.Equal(gear, car.currentGear);
    }

    [Fact]
    public void Throttle_DrivesAllWheelsForwardAndShiftsUp()
    {
        var car = Drive(0.2f);
        // Positive torque on all four wheels shows that the default drivetrain drives every wheel.
        Assert.All(GameScene.Wheels(car), w => Assert.True(w.collider.motorTorque > 0));
        float speed = car.speed;
        Assert.True(speed > 5 && car.GetComponent<Rigidbody>().velocity.z > 0);
        Engine.Run(1);
        Assert.True(car.speed > speed && car.currentGear > 1, $"{car.speed} km/h in gear {car.currentGear}");
    }

    [Fact]
    public void Steering_TurnsFrontWheelsOnly()
    {
        var car = GameScene.Load(1);
        Input.SetAxis("Horizontal", 1);
        Engine.Run(0.2f);
        var w = GameScene.Wheels(car);
        // At rest the full maxSteerAngle of 45°.
        Assert.Equal(new[] { 45f, 45, 0, 0 }, System.Array.ConvertAll(w, x => x.collider.steerAngle));
    }

    [Fact]
    public void Brake_SlowsTheMovingCarAndLightsTaillights()
    {
        var car = Drive(0.5f);
        Assert.Equal(Dark, Tail(car));
        float speed = car.speed;
        Input.SetAxis("Jump", 1);
        Engine.Run(0.1f);
        // Throttle is still held, so 0.1 s of Jump must take more than 50 km/h off against it.
        Assert.True(car.speed < speed - 50, $"{speed} -> {car.speed}");
        Assert.Equal(Red, Tail(car));
    }

    [Fact]
    public void Reverse_GearZeroDrivesBackwardWithReverseLightsAndEngineSound()
    {
        var car = Drive(0.05f);
        Assert.Equal(1, car.currentGear);
        Assert.DoesNotContain(car.carLights.reverseLights, l => l.enabled);
        Input.SetAxis("Vertical", -1);
        Engine.Run(1);
        // Gear 0 with NeutralGear false is reverse; after a second the body moves along negative z
        // at more than 1 m/s.
        Assert.Equal(0, car.currentGear);
        Assert.True(car.GetComponent<Rigidbody>().velocity.z < -1);
        Assert.All(car.carLights.reverseLights, l => Assert.True(l.enabled && l.intensity == 10));
        Assert.Equal(Red, Tail(car));
        Assert.True(Res(car).isReversing);
    }

    [Fact]
    public void ManualGearbox_ToggledByG_ShiftsWithPageKeysThroughNeutral()
    {
        var car = GameScene.Load(1);
        GameScene.Key(KeyCode.G);
        Assert.False(car.carSetting.automaticGear);
        // The GetInt defaults are the opposite of the expected values, here and at the end, so
        // each check fails if G never wrote the pref.
        Assert.Equal(0, PlayerPrefs.GetInt("automaticGear", 1));

        GameScene.Key(KeyCode.PageUp); // reverse -> neutral: the engine revs, the car stays
        Assert.True(car.NeutralGear);
        Input.SetAxis("Vertical", -1);
        Engine.Run(0.2f);
        Assert.True(car.speed < 0.1f && car.motorRPM > 2000, $"{car.speed} km/h at {car.motorRPM} rpm");
        GameScene.Key(KeyCode.PageUp); // within 0.5 s of the last upshift: ignored
        Assert.True(car.NeutralGear);

        // 0.2 s has already passed since the first upshift, so 0.3 s more reaches the 0.5 s hold
        // and this PageUp counts.
        Engine.Run(0.3f);
        GameScene.Key(KeyCode.PageUp);
        Assert.Equal(1, car.currentGear);
        Assert.False(car.NeutralGear);
        Input.SetAxis("Vertical", 1);
        Engine.Run(1); // no automatic upshift
        Assert.Equal(1, car.currentGear);

        GameScene.Key(KeyCode.PageDown); // 1 -> neutral
        Assert.Equal((0, true), (car.currentGear, car.NeutralGear));
        Engine.Run(0.1f);
        GameScene.Key(KeyCode.PageDown); // neutral -> reverse
        // Neutral and reverse share gear 0 and differ only in NeutralGear.
        Assert.Equal((0, false), (car.currentGear, car.NeutralGear));

        GameScene.Key(KeyCode.G);
        Assert.True(car.carSetting.automaticGear);
        Assert.Equal(1, PlayerPrefs.GetInt("automaticGear", 0));
    }

    [Fact]
    public void ManualNeutralStart_ToggledToAutomatic_Drives()
    {
        // Saving automaticGear as 0 starts the car manual and in neutral.
        var car = GameScene.Load(1, ("automaticGear", 0));
        Assert.True(car.NeutralGear);
        GameScene.Key(KeyCode.G);
        Input.SetAxis("Vertical", 1);
        Engine.Run(1);
        Assert.True(!car.NeutralGear && car.speed > 5, $"{car.speed} km/h in gear {car.currentGear}");
    }

    [Fact]
    public void Nitro_DrainsWithBoostAndSoundThenRefills()
    {
        var car = Drive(1.2f);
        Assert.True(car.currentGear > 1 && car.speed > 50);
        Input.SetKey(KeyCode.LeftShift, true);
        Engine.Run(0.3f);
        float power = car.powerShift;
        // Held Left Shift drains the reserve below 100, plays the nitro sound and sets torque
        // exactly to shiftPower; 0.3 s after release the reserve refills and carPower returns.
        Assert.True(power < 100 && car.carSounds.nitro.isPlaying && car.curTorque == car.carSetting.shiftPower);
        Input.SetKey(KeyCode.LeftShift, false);
        Engine.Run(0.3f);
        Assert.True(car.powerShift > power && !car.carSounds.nitro.isPlaying && car.curTorque == car.carSetting.carPower);
    }

    [Fact]
    public void WheelParticles_RoadWhileDriving_SkidWhenBraking()
    {
        var car = GameScene.Load(1);
        var particle = GameScene.Find("WheelParticle");
        // EmissionModule reads through to the particle system, so this copy shows later changes.
        var emission = particle.GetComponent<ParticleSystem>().emission;
        var audio = particle.GetComponent<AudioSource>();
        Assert.False(emission.enabled);
        Input.SetAxis("Vertical", 1);
        Engine.Run(0.3f);
        Assert.True(car.speed > 5 && emission.enabled && audio.isPlaying);
        Assert.Equal("Road", audio.clip.name);
        Input.SetAxis("Jump", 1);
        Engine.Run(0.05f);
        Assert.Equal("Skid", audio.clip.name);
    }

    [Fact]
    public void RemoteCar_IsNotControlled_TurnsWheelsOnlyNearTheCamera()
    {
        Room(1);
        var remote = GameScene.Get<VehicleControl>("RemoteCar");
        Assert.False(remote.IsPlayerCar || remote.ActiveControl);
        var wheel = remote.AllWheelModels[0];
        var rotation = wheel.localRotation;
        Engine.Run(0.2f);
        Assert.NotEqual(rotation, wheel.localRotation);

        // The camera is moved 500 units away, and 0.2 s passes before sampling, so the 0.5 s check
        // starts after the change has taken effect.
        GameScene.Find("Main Camera").transform.position = new Vector3(0, 2, 500);
        Engine.Run(0.2f);
        rotation = wheel.localRotation;
        Engine.Run(0.5f);
        Assert.Equal(rotation, wheel.localRotation);
    }

    [Fact]
    public void HighVelocity_Above173MetresPerSecond_Disconnects()
    {
        var body = Room(1).GetComponent<Rigidbody>();
        // Velocity is forced on each of 130 frames so physics cannot slow the body; 170 stays
        // under the 173 limit and 200 is above it.
        void Hold(float z) { for (int i = 0; i < 130; i++) { body.velocity = new Vector3(0, 0, z); Engine.Frame(); } }
        Hold(170);
        Assert.True(PhotonNetwork.IsConnected);
        Hold(200);
        Assert.False(PhotonNetwork.IsConnected);
    }

    /// <summary>
    /// 1.4 * 0.6 = 0.84, plus 0.23 gives 1.07.
    /// </summary>
    [Fact]
    public void CameraHeight_FollowsBodyHeight()
    {
        // round(0.23 + 1.4 * 0.6, 3)
        Assert.Equal(1.07f, GameScene.Load(0.1f).CameraTPSHeight);
    }

    [Fact]
    public void EngineSound_FollowsCar_HoldsGasOffForWaitAfterShift()
    {
        var car = GameScene.Load(1);
        var res = Res(car);
        Assert.Equal(car.carSetting.LimitForwardSpeed, res.carMaxSpeed);
        Input.SetAxis("Vertical", 1);
        FrameUntilGear(car, 1);
        Assert.True(res.isShifting && !res.gasPedalPressing);
        Engine.Run(0.25f); // the car's own shift flag ends at 0.2 s
        // At 0.25 s the car has finished shifting but the sound still holds the gas off; by 0.35 s
        // it lets go, so the sound's hold ends between the two.
        Assert.True(res.isShifting && !car.isShifting && !res.gasPedalPressing);
        Engine.Run(0.1f);
        Assert.True(!res.isShifting && res.gasPedalPressing);
        Assert.Equal((car.motorRPM, car.speed), (res.engineCurrentRPM, res.carCurrentSpeed));
        Input.SetAxis("Vertical", 0);
        Engine.Frame();
        Assert.False(res.gasPedalPressing);
    }

    [Fact]
    public void EngineSound_ReleaseFalse_GasOnAnyThrottleWithoutHold()
    {
        var car = GameScene.Load(1);
        // Option False on the first RCK_RES2 under the car keeps the gas pressed through a shift.
        car.GetComponentsInChildren<RCK_RES2>()[0].releaseGasAtShifting = RCK_RES2.ReleaseGasPedal.False;
        var res = Res(car);
        Input.SetAxis("Vertical", 1);
        FrameUntilGear(car, 1);
        Assert.True(res.gasPedalPressing && res.isShifting);
        Input.SetAxis("Vertical", 0);
        Engine.Frame();
        Assert.False(res.gasPedalPressing);
        // Reverse throttle counts as gas at once, before any shift out of first.
        Input.SetAxis("Vertical", -1); // still in gear 1
        Engine.Frame();
        Assert.True(res.gasPedalPressing && car.currentGear == 1);
        Engine.Run(1);
        Assert.True(res.isReversing);
        Input.SetAxis("Vertical", 1); // forward throttle clears reversing here too
        // Two seconds are allowed for the gearbox to leave gear 0.
        Engine.Run(2);
        Assert.True(car.currentGear > 0 && !res.isReversing, $"gear {car.currentGear}");
    }
}
