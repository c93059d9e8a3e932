/*
 * Drives a four-wheeled car on Unity WheelColliders and keeps its visible parts in step with them,
 * for both a locally controlled car and a remote copy synced over Photon. Awake finds the scene's
 * GameManager and decides whether this instance is the player's car. It strips the Photon
 * components in single player and builds one collider object per wheel model; Start then applies
 * the saved drivetrain and wheel choices. Each FixedUpdate reads input, runs the gearbox and moves
 * the centre of mass, then loops over the four wheels to set braking, friction, nitro, mesh
 * rotation, skid particles and suspension height. It finally turns the averaged wheel speed into
 * engine RPM and motor torque. Cars without active control skip input and torque, and only spin
 * their wheel meshes from the synced rigidbody velocity when the camera is near.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;


public class VehicleControl : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from an active-scene root object carrying a GameManager, and exposed through
    /// the GameManager property.
    /// </summary>
    private GameManager _gameManager;

    /// <summary>
    /// These three flags only gate what OnDrawGizmos draws in the editor.
    /// </summary>
    public bool drawCubeGizmo = false;
    public bool drawCentreSphere = false;
    public bool drawViewGizmo = false;

    /// <summary>
    /// Fetched in Awake. Its IsMine is read only on branches that first check for multiplayer,
    /// because in single player Awake removes the PhotonView component.
    /// </summary>
    PhotonView photonView;
    /// <summary>
    /// The GameManager's main camera. DistanceToCamera measures remote cars against it.
    /// </summary>
    Camera _carCamera;
    /// <summary>
    /// Read only for remote cars, whose wheel meshes are spun from this component's m_Body
    /// velocity.
    /// </summary>
    private PhotonRigidbodyView m_photonRigidbodyView;

    public CarSetting carSetting;
    [SerializeField] CarBody _carBody;
    [SerializeField] CarBrakes carBrakes;
    [SerializeField] BrakeDiscs brakeDiscs;
    public CarWheels carWheels;
    /// <summary>
    /// Set at the end of Awake to 6.28 times the rear radius, e.g. 6.28 × 0.385 ≈ 2.42 m with the
    /// default WheelSetting. Used to turn remote velocity into wheel revolutions.
    /// </summary>
    private float wheelCircumference;
    public CarLights carLights;
    [SerializeField] Taillights _taillights;
    /// <summary>
    /// Taken through Renderer.material, which gives this renderer its own material instance, so
    /// emission changes light only this car's taillights.
    /// </summary>
    Material taillightsMaterial;
    public CarSounds carSounds;
    public CarParticles carParticles;

    /// <summary>
    /// Steering input in the range -1 to 1, moved toward the Horizontal axis by at most 0.2 per
    /// physics step.
    /// </summary>
    float steer;
    /// <summary>
    /// The raw Vertical axis, but CarSetting_ShiftCenter may flip its sign while reversing, before
    /// the wheel loop reads it.
    /// </summary>
    [HideInInspector] public float accel;
    /// <summary>
    /// True while Jump is held, or forced true for the player car while customize mode is open.
    /// </summary>
    [HideInInspector] public bool brake;
    /// <summary>
    /// Nitro arming flag. It is cleared when powerShift reaches 0 and set again only once
    /// powerShift climbs back above 98.
    /// </summary>
    bool shiftmotor;
    [HideInInspector] public bool shift;
    /// <summary>
    /// Speed in km/h (velocity magnitude in m/s times 3.6), refreshed at the start of every
    /// FixedUpdate.
    /// </summary>
    [HideInInspector] public float speed;
    /// <summary>
    /// Set to 1 on an upshift and 1.5 on a downshift, then decays by 0.05 per active physics step.
    /// </summary>
    float shiftTime;
    /// <summary>
    /// Earliest Time.timeSinceLevelLoad at which ShiftUp or ShiftDown will act again.
    /// </summary>
    float shiftDelay;
    /// <summary>
    /// Index into carSetting.gears. Index 0 is shared by reverse (gears[0] is negative by default)
    /// and neutral, and NeutralGear tells them apart.
    /// </summary>
    [HideInInspector] public int currentGear = 0;
    /// <summary>
    /// Smoothed engine speed, clamped to 1200–5600 each active step. It picks the efficiency entry
    /// and drives automatic shifting.
    /// </summary>
    [HideInInspector] public float motorRPM;
    [HideInInspector] public bool Backward;
    [HideInInspector] public float accelFwd, accelBack, steerAmount;
    /// <summary>
    /// Throttle target, smoothed 10% per step toward 5500 × accel. A driving wheel whose rpm
    /// magnitude exceeds it gets no motor torque.
    /// </summary>
    float wantedRPM;
    /// <summary>
    /// Mesh angle saved from the last wheel that took the non-braking path. Braked wheels are reset
    /// to it before their spin is advanced.
    /// </summary>
    float w_rotate;
    /// <summary>
    /// Divisor, together with slip2, of every wheel's friction stiffness, so a larger value makes
    /// the tyres slide more easily.
    /// </summary>
    float slip;
    /// <summary>
    /// Added to slip in the stiffness divisor and decayed toward 0 by 0.1 per active step. Above 2
    /// it switches steering to the slow lerp.
    /// </summary>
    float slip2;
    /// <summary>
    /// 22 factors indexed by motorRPM / 250. For example, 2000 RPM gives index 8 and factor 1, 1200
    /// RPM gives index 4 and 0.80, and 5600 RPM gives 22, which is clamped to 21 and 0.05.
    /// </summary>
    readonly float[] efficiencyTable = { .60f, .65f, .70f, .75f, .80f, .85f, .90f, 1, 1, .95f, .80f, .70f, .6f, .5f, .45f, .40f, 0.36f, 0.33f, 0.3f, .2f, .1f, 0.05f };
    readonly float efficiencyTableStep = 250.0f;
    /// <summary>
    /// Only meaningful with currentGear 0: true means neutral, false means reverse. Automatic mode
    /// keeps it false.
    /// </summary>
    [HideInInspector] public bool NeutralGear = true;
    /// <summary>
    /// Rest rotation of the steering wheel model. Steering is added to its z angle each step.
    /// </summary>
    Vector3 steerCurAngle;

    /// <summary>
    /// Base torque for the motor formula: carPower normally, shiftPower while the nitro reserve
    /// lasts.
    /// </summary>
    [HideInInspector] public float curTorque = 100;
    /// <summary>
    /// Nitro reserve from 0 to 100. It drains while boosting and refills otherwise.
    /// </summary>
    [HideInInspector] public float powerShift = 100;

    Rigidbody carRigid;
    public ControlMode ControlMode { get; private set; } = ControlMode.simple; 

    /// <summary>
    /// False for remote cars in multiplayer. It gates input, the gearbox, nitro, wheel-mesh spin
    /// from colliders, skid particles, lights and motor torque.
    /// </summary>
    public bool ActiveControl { get; set; } = true;

    /// <summary>
    /// One skid-particle object per wheel, created on first ground contact and indexed in the same
    /// order as _carWheels.
    /// </summary>
    readonly GameObject[] Particle = new GameObject[4];
    /// <summary>
    /// Speed of the previous active step. Starting at -10 means the sudden-deceleration test (speed
    /// below lastSpeed minus 10) cannot fire on the first step.
    /// </summary>
    float lastSpeed = -10.0f;

    /// <summary>
    /// Read by ChangeDrivingWheels to decide which wheels receive motor torque on the player car.
    /// </summary>
    public WheelType _wheelTypeChoise = WheelType.AWD;
    /// <summary>
    /// Rebuilt in SetupCarWheels in front-left, front-right, rear-left, rear-right order, replacing
    /// any serialized contents.
    /// </summary>
    [SerializeField] private WheelComponent[] _carWheels;

    /// <summary>
    /// Defaults to true until Awake decides. SetWheelComponent reads it, so wheel setup has to come
    /// after that decision.
    /// </summary>
    public bool IsPlayerCar { get; private set; } = true;
    public List<Transform> AllWheelModels { get; private set; }

    public GameManager GameManager => _gameManager;

    /// <summary>
    /// Squared distance to the camera, in square metres. The default 800,000 is above the 10,000
    /// threshold (100 m), so remote wheel animation stays off until DistanceToCamera first runs.
    /// </summary>
    public float CamDistance { get; private set; } = 800_000;
    public float CameraTPSHeight { get; private set; } = 1.1f;

    /// <summary>
    /// Switched on only for the player's own car in Awake.
    /// </summary>
    [SerializeField] private GameObject _stuntObjects_Shadow;


    /// <summary>
    /// Creates a child object on the CarBody layer at the wheel model's position with the car's
    /// rotation, adds a WheelCollider to it, and pairs it with the model in a new WheelComponent.
    /// Both posY and startPos come from the collider object's local position after parenting.
    /// </summary>
    private WheelComponent SetWheelComponent(Transform wheel, float maxSteer, bool isDrivingWheel, float posY)
    {
        WheelComponent _wheelComponent = new WheelComponent(); // создаём компонент

        GameObject wheelCollider = new GameObject(wheel.name + " - WheelCol") { layer = LayerMask.NameToLayer("CarBody") };

        // Only the player's car leaves skid marks. Remote and non-player cars get plain colliders.
        if (IsPlayerCar)
        {
            wheelCollider.AddComponent<WheelSkidmarks>(); // след от шин
        }

        wheelCollider.transform.parent = transform; // родитель это гейм обьекта на котором находится скрипт
        wheelCollider.transform.position = wheel.position; // позиция колёс
        wheelCollider.transform.eulerAngles = transform.eulerAngles; // углы обьекта на котором находится скрипт
        wheelCollider.AddComponent(typeof(WheelCollider)); // добавить колайдер колёс

        _wheelComponent.wheel = wheel; // передать в компонент колёса
        _wheelComponent.collider = wheelCollider.GetComponent<WheelCollider>();

        _wheelComponent.IsDrivingWheel = isDrivingWheel;
        // Later caps how high FixedUpdate may lift the wheel mesh toward the body.
        _wheelComponent.posY = wheelCollider.transform.localPosition.y;

        _wheelComponent.maxSteer = maxSteer;
        _wheelComponent.startPos = wheelCollider.transform.localPosition;

        return _wheelComponent;
    }

    /// <summary>
    /// Builds the four wheel colliders and gives them the shared suspension and friction settings.
    /// </summary>
    private void SetupCarWheels() // настроить свойства колайдеров
    {
        // FixedUpdate relies on this order: indices 0 and 1 drive the front brake calipers, and
        // indices 2 and 3 are treated as rear wheels for the handbrake and skid particles.
        _carWheels = new WheelComponent[4];

        //              переднее левое                                    1 или 0
        _carWheels[0] = SetWheelComponent(carWheels.wheels.frontLeft,  carSetting.maxSteerAngle,   carWheels.wheels.frontWheelDrive,   carWheels.wheels.frontLeft.position.y);
        _carWheels[1] = SetWheelComponent(carWheels.wheels.frontRight, carSetting.maxSteerAngle,   carWheels.wheels.frontWheelDrive,   carWheels.wheels.frontRight.position.y);
        // Rear wheels get a max steer of 0, so the steering formula always leaves them straight.
        _carWheels[2] = SetWheelComponent(carWheels.wheels.rearLeft,   0f,                          carWheels.wheels.rearWheelDrive,    carWheels.wheels.rearLeft.position.y); // без попорота
        _carWheels[3] = SetWheelComponent(carWheels.wheels.rearRight,  0f,                          carWheels.wheels.rearWheelDrive,    carWheels.wheels.rearRight.position.y); // без поворота

        // The steering-wheel transform is optional. Its rest angle is stored only when one is
        // assigned.
        if (carSetting.carSteer) // поворот руля
        {
            steerCurAngle = carSetting.carSteer.localEulerAngles;
        }

        foreach (var wheelCol in _carWheels)
        {
            WheelCollider collider = wheelCol.collider; // получить колайдер колёс

            // The force application point is placed at the suspension distance as well.
            collider.mass = carWheels.setting.Weight; // масса колайдера
            collider.suspensionDistance = carWheels.setting.Distance; // дистанция подвески
            collider.forceAppPointDistance = carWheels.setting.Distance; // дистанция приложения силы

            // The radius is chosen from the wheel model's name, ignoring case. A name with neither
            // word keeps the WheelCollider's own default radius.
            if (wheelCol.wheel.name.Contains("front", System.StringComparison.OrdinalIgnoreCase))
            {
                collider.radius = carWheels.setting.frontRadius;
            }
            else if (wheelCol.wheel.name.Contains("rear", System.StringComparison.OrdinalIgnoreCase))
            {
                collider.radius = carWheels.setting.rearRadius;
            }
            collider.center = carWheels.setting.Center; // центр

            // JointSpring and WheelFrictionCurve are structs, so each is edited as a copy and must
            // be assigned back to the collider to take effect.
            JointSpring colliderSpring = collider.suspensionSpring; // пружики для подвески

            colliderSpring.spring = carSetting.springs; // сила пружика подвески
            colliderSpring.damper = carSetting.dampers; // сила демпфера
            colliderSpring.targetPosition = carSetting.targetPos; // конечная позиция при приземлении

            collider.suspensionSpring = colliderSpring; // присвоить пружины

            // Трение с землёй.

            WheelFrictionCurve colliderFriction = collider.forwardFriction; // трение вперёд

            // Starting forward friction curve. Its stiffness is recalculated every physics step
            // from slip.
            colliderFriction.extremumSlip = 2f; // жест скольжения
            colliderFriction.extremumValue = 1f; // наколнный участок
            colliderFriction.asymptoteSlip = 20; // асимптотический скольжения
            colliderFriction.asymptoteValue = 5000; // асимптотическое значения
            colliderFriction.stiffness = carSetting.stiffness; // жёсткость

            collider.forwardFriction = colliderFriction;

            colliderFriction = collider.sidewaysFriction; // трение вбок

            // Sideways curve. Its stiffness and extremumSlip are also recalculated every step.
            colliderFriction.extremumSlip = 3;
            colliderFriction.extremumValue = 2.4f;
            colliderFriction.asymptoteSlip = 30;
            colliderFriction.asymptoteValue = 8500;
            colliderFriction.stiffness = carSetting.stiffness;

            collider.sidewaysFriction = colliderFriction;
        }
    }

    /// <summary>
    /// The order here matters: GameManager and camera first, then the player check, Photon cleanup
    /// and gear mode, and only then wheel setup, which reads IsPlayerCar.
    /// </summary>
    private void Awake()
    {
        // Every root object is checked, so if several carry a GameManager the last one found is
        // kept.
        foreach (var rootObject in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            if (rootObject.TryGetComponent<GameManager>(out GameManager game))
            {
                _gameManager = game;
                _carCamera = game.MainCamera;
            }
        }

        carRigid = GetComponent<Rigidbody>();
        m_photonRigidbodyView = GetComponent<PhotonRigidbodyView>();

        // Needs _carBody assigned, because it reads the body renderer's bounds.
        Set_VehicleCamera_TPSHeight();

        photonView = PhotonView.Get(this);
        // A car counts as the player's when this client owns its PhotonView in multiplayer, or
        // always in single player.
        if ((GameManager.SingleMultiPref == GameProperties.MultiPlayer && photonView.IsMine) || GameManager.SingleMultiPref == GameProperties.SinglePlayer)
        {
            IsPlayerCar = true;

            _stuntObjects_Shadow.SetActive(true);
        }
        else
        {
            IsPlayerCar = false;
        }

        // Shift particles start hidden. ActivateShiftParticles shows them again one second after
        // Start, for the player car only.
        foreach (var particles in carParticles.shiftParticles)
        {
            particles.gameObject.SetActive(false);
        }

        AllWheelModels = new List<Transform>()
        {
            carWheels.wheels.frontLeft,
            carWheels.wheels.frontRight,
            carWheels.wheels.rearLeft,
            carWheels.wheels.rearRight
        };

        if (_taillights.taillightsRend)
        {
            taillightsMaterial = _taillights.taillightsRend.material;
        }

        // A remote copy gets no control, predicted (extrapolated) motion and cheaper discrete
        // collision checks. Its taillight emission is set to black once, and all reverse lights
        // are disabled whether or not a taillight renderer exists.
        if (GameManager.SingleMultiPref == GameProperties.MultiPlayer && !photonView.IsMine) // если не своя машинка в мультиплеере
        {
            ActiveControl = false;

            //                               экстраполяция - предсказывать положение
            carRigid.interpolation = RigidbodyInterpolation.Extrapolate;
            carRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;

            _carBody.carBody.GetComponent<Renderer>().lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;

            if (_carBody.carBody.TryGetComponent<LightProbeProxyVolume>(out LightProbeProxyVolume lightsProx))
            {
                lightsProx.enabled = false;
            }

            if (_taillights.taillightsRend) // выключить задние фары у чужой машинки
            {
                taillightsMaterial.EnableKeyword("_EMISSION");
                taillightsMaterial.SetColor("_EmissionColor", new Color(0, 0, 0, 1));

                foreach (var light in carLights.reverseLights)
                {
                    light.enabled = false;
                }
            }

            if (!_taillights.taillightsRend)
            {
                foreach (var light in carLights.reverseLights)
                {
                    light.enabled = false;
                }
            }
        }

        // The saved choice defaults to 1, meaning automatic, when the key is missing.
        if (IsPlayerCar) // если это игрок
        {
            carSetting.automaticGear = PlayerPrefs.GetInt("automaticGear", 1) != 0;
        }
        else // узнать расстояние до камеры
        {
            // Non-player cars refresh CamDistance every 0.12 s, starting after 0.25 s.
            InvokeRepeating("DistanceToCamera", 0.25f, 0.12f);
        }

        if (GameManager.SingleMultiPref == GameProperties.SinglePlayer) // чтобы оффлайн не трогало photon
        {
            // Placed after every PhotonView read above, so single player never touches Photon
            // again.
            gameObject.RemoveComponent<PhotonView>();
            gameObject.RemoveComponent<PhotonTransformView>();
            gameObject.RemoveComponent<PhotonRigidbodyView>();
        }

        // Automatic mode never uses neutral.
        if (carSetting.automaticGear)
        {
            NeutralGear = false;
        }


        SetupCarWheels(); // настроить колайдеры

        // Uses the rear radius only. This circumference sets the remote wheel spin rate.
        wheelCircumference = 6.28f * carWheels.setting.rearRadius; // окружность задних колёс
    }

    void Start()
    {
        // Drivetrain is loaded from prefs, defaulting to AWD (0) when unset.
        GetDriveTrainModeFromPrefs(PlayerPrefs.GetInt("DriveTrainPref", (int)WheelType.AWD));

        if (PlayerPrefs.HasKey(GamePrefs.WheelsSliderPrefs)) // заменить колёса
        {
            int wheels_Choosed_Value = PlayerPrefs.GetInt(GamePrefs.WheelsSliderPrefs); // установленные колёса из настроек

            PhotonView photonView = PhotonView.Get(this); // photon view машинки игрока

            // AllBuffered keeps the call on the server, so players who join the room later also
            // see this car's chosen wheels.
            if (GameManager.SingleMultiPref == GameProperties.MultiPlayer && photonView.IsMine && PhotonNetwork.InRoom) // для multi
            {
                // The wheel index goes out to every client, including this one, so the owner does
                // not call ChangePlayerCarWheels directly here.
                photonView.RPC(nameof(ChangePlayerCarWheels), RpcTarget.AllBuffered, wheels_Choosed_Value);
            }
            else if (GameManager.SingleMultiPref == GameProperties.SinglePlayer) // для оффлайна
            {
                ChangePlayerCarWheels(wheels_Choosed_Value);
            }
        }

        // One-second delay before the shift particles are switched back on.
        Invoke(nameof(ActivateShiftParticles), 1f); // включить партиклы с задними шинами после того как будут получены все компоненты через RPC

        // Checked every 2 s, starting after 2 s.
        InvokeRepeating("DisconnectOnHighVelocity", 2f, 2f); // отключиться если больше чем
    }

    private void ActivateShiftParticles()
    {
        if (IsPlayerCar)
        {
            foreach (var particles in carParticles.shiftParticles)
            {
                particles.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Camera height is 0.23 plus 60% of the body mesh's local bounds height, rounded to 3
    /// decimals. For example, a body 1.4 units tall gives 0.23 + 0.84 = 1.07.
    /// </summary>
    private void Set_VehicleCamera_TPSHeight()
    {
        Vector3 carBodySize = _carBody.carBody.GetComponent<Renderer>().localBounds.size; // размер корпуса
        float h = 0.23f + carBodySize.y * 0.6f; // установить высоту камеры

        CameraTPSHeight = (float)System.Math.Round(h, 3);
    }

    /// <summary>
    /// Also callable as an RPC. An index that is negative, past the end of ChangableWheels, or a
    /// null list is ignored.
    /// </summary>
    [PunRPC]
    public void ChangePlayerCarWheels(int wheelsSliderValuePrefs) // настройка колёс игрока
    {
        if (LoadPlayerCars.ChangableWheels == null || wheelsSliderValuePrefs < 0 || wheelsSliderValuePrefs >= LoadPlayerCars.ChangableWheels.Count())
        {
            return;
        }

        RCC_Customization.ChangeWheels(this, LoadPlayerCars.ChangableWheels[wheelsSliderValuePrefs]);
    }

    [PunRPC]
    public void RepairCarDamage()
    {
        RCC_Customization.RepairCar(gameObject.GetComponent<PlayerCar_MeshDamage>());
    }

    /// <summary>
    /// In manual mode, gear 0 steps from reverse to neutral and then to gear 1, and higher gears
    /// just increment. Automatic mode simply increments. Further shifts are refused for 0.5 s after
    /// one is made.
    /// </summary>
    public void ShiftUp()
    {
        float currentTime = Time.timeSinceLevelLoad;

        if (currentTime < shiftDelay)
        {
            return;
        }

        // No upshift is possible past the last entry of gears.
        if (currentGear < carSetting.gears.Length - 1)
        {
            isShifting = true;

            if (!carSetting.automaticGear)
            {
                if (currentGear == 0)
                {
                    if (NeutralGear)
                    {
                        currentGear++;
                        NeutralGear = false;
                    }
                    else
                    {
                        NeutralGear = true;
                    }
                }
                else
                {
                    currentGear++;
                }
            }
            else
            {
                currentGear++;
            }

            shiftDelay = currentTime + 0.5f;
            shiftTime = 1;
        }

        // isShifting is scheduled to clear after 0.2 s on every call that gets past the cooldown,
        // even when no gear changed.
        Invoke(nameof(IsShiftingFalse), 0.2f);
    }

    /// <summary>
    /// Mirrors ShiftUp: in manual mode gear 1 drops to neutral (gear 0 with NeutralGear true), and
    /// neutral drops to reverse. The cooldown after a downshift is only shiftDelayTime.
    /// </summary>
    public void ShiftDown()
    {
        float currentTime = Time.timeSinceLevelLoad;

        if (currentTime < shiftDelay)
        {
            return;
        }

        // Neutral in gear 0 still counts as shiftable, so the manual step from neutral to reverse
        // is reachable.
        if (currentGear > 0 || NeutralGear)
        {
            isShifting = true;

            if (!carSetting.automaticGear)
            {
                if (currentGear == 1)
                {
                    if (!NeutralGear)
                    {
                        currentGear--;
                        NeutralGear = true;
                    }
                }
                else if (currentGear == 0)
                {
                    NeutralGear = false;
                }
                else
                {
                    currentGear--;
                }
            }
            else
            {
                currentGear--;
            }

            shiftDelay = currentTime + shiftDelayTime;
            shiftTime = 1.5f;
        }

        Invoke(nameof(IsShiftingFalse), 0.2f);
    }

    /// <summary>
    /// Cooldown used after a downshift, much shorter than the 0.5 s used after an upshift.
    /// </summary>
    private const float shiftDelayTime = 0.05f;
    /// <summary>
    /// True for about 0.2 s after a shift attempt that passed the cooldown.
    /// </summary>
    [HideInInspector] public bool isShifting;

    void IsShiftingFalse()
    {
        isShifting = false;
    }

    /// <summary>
    /// Flips the gearbox mode and saves it under the same key Awake reads. Switching to automatic
    /// also leaves neutral.
    /// </summary>
    public void ToggleAutomaticGear()
    {
        if (carSetting.automaticGear)
        {
            carSetting.automaticGear = false;
            PlayerPrefs.SetInt("automaticGear", 0);
            return;
        }

        if (!carSetting.automaticGear)
        {
            carSetting.automaticGear = true;
            NeutralGear = false;
            PlayerPrefs.SetInt("automaticGear", 1);
        }
    }

    /// <summary>
    /// Key handling runs in Update, because GetKeyDown and GetKeyUp are reliable there. G toggles
    /// the gearbox, and PageUp and PageDown shift only in manual mode.
    /// </summary>
    void Update() // в случае смены
    {
        if (Input.GetKeyUp(KeyCode.G) && ActiveControl)
        {
            ToggleAutomaticGear();
        }

        if (!carSetting.automaticGear && ActiveControl) // если порядок скоростей не автомат
        {
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                ShiftUp();
            }

            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                ShiftDown();
            }
        }
    }

    /// <summary>
    /// One physics step in this order: input, gearbox, centre of mass and lights, per-wheel
    /// braking, friction, nitro, visuals and suspension, then remote wheel animation, and last
    /// engine RPM and motor torque.
    /// </summary>
    void FixedUpdate()
    {
        speed = carRigid.velocity.magnitude * 3.6f;

        if (ActiveControl)
        {
            // A drop of more than 10 km/h in one step makes the tyres slippery. For example, going
            // from 90 to 75 km/h sets slip to 90 / 15 = 6, which divides stiffness by about 6.
            if (speed < lastSpeed - 10 && slip < 10)
            {
                slip = lastSpeed / 15.0f;
            }
            lastSpeed = speed;

            if (slip2 != 0)
            {
                slip2 = Mathf.MoveTowards(slip2, 0, 0.1f);
            }
        }

        if (ActiveControl)
        {
            // set inputs

            brake = false;
            // Brake and shift reset every step, so they are true only while their keys are held.
            shift = false;

            // A car with neither axle marked as driven reads no input, and its accel is also
            // forced to 0 below.
            if (carWheels.wheels.frontWheelDrive || carWheels.wheels.rearWheelDrive)
            {
                steer = Mathf.MoveTowards(steer, Input.GetAxis("Horizontal"), 0.2f);
                accel = Input.GetAxis("Vertical");
                brake = Input.GetButton("Jump");
                shift = Input.GetKey(KeyCode.LeftShift) | Input.GetKey(KeyCode.RightShift);
            }
        }
        else
        {
            // In customize mode the player car is held still with the brake. Otherwise an inactive
            // car gets all inputs cleared.
            if (RCC_Customization.InCustomizeMode && IsPlayerCar)
            {
                brake = true;
            }
            else
            {
                accel = 0; // !!!
                steer = 0;
                brake = false;
                shift = false;
            }
        }

        if (ActiveControl)
        {
            if (!carWheels.wheels.frontWheelDrive && !carWheels.wheels.rearWheelDrive)
            {
                accel = 0;
            }

            if (carSetting.carSteer)
            {
                // The steering wheel model turns up to 120 degrees either way around its local z
                // axis.
                carSetting.carSteer.localEulerAngles = new Vector3(steerCurAngle.x, steerCurAngle.y, steerCurAngle.z + steer * -120f);
            }

            // handle gears

            if (carSetting.automaticGear && currentGear == 1 && accel < 0)
            {
                // Automatic gearbox: below 5 km/h, holding reverse input in gear 1 drops to gear 0
                // and forward input in gear 0 rises to gear 1. Above shiftUpRPM with throttle and
                // no brake it upshifts, and below shiftDownRPM it downshifts, but never
                // automatically into gear 0.
                if (speed < 5)
                {
                    ShiftDown();
                }
            }
            else if (carSetting.automaticGear && currentGear == 0 && accel > 0)
            {
                if (speed < 5)
                {
                    ShiftUp();
                }
            }
            else if (carSetting.automaticGear && (motorRPM > carSetting.shiftUpRPM) && (accel > 0) && (!brake))
            {
                ShiftUp();
            }
            else if (carSetting.automaticGear && (motorRPM < carSetting.shiftDownRPM) && (currentGear > 1))
            {
                ShiftDown();
            }
        }

        // Called before the wheel loop because it may flip accel's sign while reversing, and the
        // braking and torque code below must see the flipped value.
        CarSetting_ShiftCenter();
        Taillights_EmissionColor();

        // Exponential smoothing: with accel held at 1, the value rises 10% of the remaining gap
        // per step toward 5500, and with accel at 0 it decays toward 0.
        wantedRPM = ((5500.0f * accel) * 0.1f) + (wantedRPM * 0.9f);

        // handle speed and turning

        float spinningWheels = 0;
        // Counted per driving wheel so spinningWheels can be averaged after the loop.
        int drivingWheelCount = 0;
        int particleIndex = 0;
        bool spinned = false;

        foreach (var wheelCol in _carWheels)
        {
            WheelCollider wheelCollider = wheelCol.collider;

            //                     передние колёса   |||| задние колёса    
            if (wheelCol.IsDrivingWheel)
            {
                // With the brake held in gear 0 or 1, or in neutral, driving wheels report a
                // throttle-based idle figure instead of their real rpm, so the engine can rev
                // without the wheels turning.
                if (!NeutralGear && brake && currentGear < 2)
                {
                    spinningWheels += accel * carSetting.idleRPM;
                }
                else if (!NeutralGear)
                {
                    spinningWheels += wheelCollider.rpm;
                }
                else
                {
                    spinningWheels += carSetting.idleRPM * accel;
                }

                drivingWheelCount++;
            }

            // Reverse input brakes all four wheels, while the brake button brakes only the rear
            // pair (indices 2 and 3). Braking zeroes wantedRPM for the rest of this step.
            if (brake || accel < 0) // брекать
            {
                if (accel < 0 || (brake && (wheelCol == _carWheels[2] || wheelCol == _carWheels[3])))
                {
                    if (brake && accel > 0)
                    {
                        // Brake plus throttle lets slip grow toward 5, loosening the rear tyres
                        // for a power slide.
                        slip = Mathf.Lerp(slip, 5, accel * 0.01f);
                    }
                    else if (speed > 1)
                    {
                        slip = Mathf.Lerp(slip, 1, 0.002f);
                    }
                    else
                    {
                        slip = Mathf.Lerp(slip, 1, 0.02f);
                    }

                    wantedRPM = 0;
                    wheelCollider.brakeTorque = carSetting.brakePower;
                    wheelCol.rotation = w_rotate;
                }
            }
            else
            {
                // Coasting, or sitting in neutral, applies a light 2000 brake torque so the car
                // rolls to a stop.
                if (accel == 0 || NeutralGear)
                {
                    wheelCollider.brakeTorque = 2000; // 2000
                }
                else
                {
                    wheelCollider.brakeTorque = 0;
                }

                if (speed > 0.0f)
                {
                    // Above 100 km/h the slip target grows with steering, e.g. full lock aims for
                    // 2, so fast turns lose grip.
                    if (speed > 100)
                    {
                        slip = Mathf.Lerp(slip, 1 + Mathf.Abs(steer), 0.02f);
                    }
                    else
                    {
                        slip = Mathf.Lerp(slip, 1.5f, 0.02f);
                    }
                }
                else
                {
                    slip = Mathf.Lerp(slip, 0.01f, 0.02f);
                }

                w_rotate = wheelCol.rotation;
            }

            // update stiffness value of wheel collider

            WheelFrictionCurve colliderFriction = wheelCollider.forwardFriction;
            // Stiffness is the setting divided by the total slip. For example, stiffness 2 with
            // slip 1.5 and slip2 0 gives about 1.33 forward and 1.07 sideways.
            colliderFriction.stiffness = carSetting.stiffness / (slip + slip2); // жёсткость вперёд назад
            wheelCollider.forwardFriction = colliderFriction;

            colliderFriction = wheelCollider.sidewaysFriction;
            colliderFriction.stiffness = (carSetting.stiffness * 0.8f) / (slip + slip2); // жёсткость вбок
            // Sideways extremum slip widens with steering, from 0.2 straight ahead to 1.2 at full
            // lock.
            colliderFriction.extremumSlip = 0.2f + Mathf.Abs(steer);
            wheelCollider.sidewaysFriction = colliderFriction;

            // setup nitro

            if (ActiveControl)
            {
                // Nitro needs the Shift key, a gear above 1, more than 50 km/h, an armed reserve
                // and nearly straight steering. This block runs once per wheel, so the reserve
                // drains and refills four times per physics step.
                if (shift && currentGear > 1 && speed > 50 && shiftmotor && Mathf.Abs(steer) < 0.2f)
                {
                    if (powerShift == 0) { shiftmotor = false; }

                    powerShift = Mathf.MoveTowards(powerShift, 0, Time.deltaTime * 10);
                    carSounds.nitro.volume = Mathf.Lerp(carSounds.nitro.volume, 0.1f, Time.deltaTime * 10);
                    if (!carSounds.nitro.isPlaying)
                    {
                        carSounds.nitro.GetComponent<AudioSource>().Play();
                    }

                    // Boost torque lasts only while the reserve is above 0. When it runs out,
                    // shiftmotor is disarmed and the else branch takes over on later steps.
                    curTorque = (powerShift > 0) ? carSetting.shiftPower : carSetting.carPower;

                    foreach (var particles in carParticles.shiftParticles)
                    {
                        var em = particles.emission;
                        em.rateOverTime = 50f;
                    }
                }
                else
                {
                    // The reserve must recover past 98 before nitro can fire again.
                    if (powerShift > 98)
                    {
                        shiftmotor = true;
                    }

                    carSounds.nitro.volume = Mathf.MoveTowards(carSounds.nitro.volume, 0, Time.deltaTime * 2);
                    if (carSounds.nitro.volume == 0) { carSounds.nitro.Stop(); }
                    powerShift = Mathf.MoveTowards(powerShift, 100, Time.deltaTime * 5);
                    curTorque = carSetting.carPower;

                    foreach (var particles in carParticles.shiftParticles)
                    {
                        var em = particles.emission;
                        em.rateOverTime = 0;
                    }
                }
            }

            // rot wheels (wheel mesh / cilinder)

            if (ActiveControl)
            {
                //                                  скорость вращения колёс   |и|  градусы поворота колёс
                wheelCol.rotation = Mathf.Repeat(wheelCol.rotation + Time.deltaTime * wheelCollider.rpm * 360.0f / 60.0f, 360);
                // Spin advances by rpm × 360 / 60 degrees per second, wrapped to 0–360. The visual
                // steer angle is twice the collider angle, clamped to ±35 degrees and smoothed 10%
                // per step.
                wheelCol.rotation2 = Mathf.Lerp(wheelCol.rotation2, Mathf.Clamp(wheelCollider.steerAngle * 2.0f, -35, 35), 0.1f);

                // rot tires

                //                                    вращение колёс   | и  угол колёс | и в бок угол
                wheelCol.wheel.localRotation = Quaternion.Euler(wheelCol.rotation, wheelCol.rotation2, 0f);

                // brakes

                carBrakes.brake_L_Tsf.localRotation = Quaternion.Euler(0, _carWheels[0].rotation2, 0f);  // локальные углы тормозных колёс по углу поворота колеса, которые закреплены на колёсах
                // Front brake calipers follow the steer angle of wheels 0 and 1 but do not spin.
                carBrakes.brake_R_Tsf.localRotation = Quaternion.Euler(0, _carWheels[1].rotation2, 0f);

                // brakes discs

                //                                        реальное вращение колеса  задние тормоза дисков впереди,
                brakeDiscs.brake_disc_L.localRotation = Quaternion.Euler(wheelCol.rotation, 0, 0f); // задние дисков тормоза по углу вращении колёс, но которые закреплены и поворачиваются, не брать в счет эти обьекты для крутиния колёс, потому что перед и зад диски крепятся через 1 ось с колёсами при таком развитии
                // All four disc transforms take the angle of whichever wheel is being processed,
                // so after the loop they hold the last wheel's spin.
                brakeDiscs.brake_disc_R.localRotation = Quaternion.Euler(wheelCol.rotation, 0, 0f);

                brakeDiscs.brake_discRL.localRotation = Quaternion.Euler(wheelCol.rotation, 0, 0f);
                brakeDiscs.brake_discRR.localRotation = Quaternion.Euler(wheelCol.rotation, 0, 0f);
            }

            // new partycle based skidmarks
            Vector3 lp = wheelCol.wheel.localPosition;

            // A grounded wheel updates its skid particles and sound and sits on the ground. An
            // airborne wheel hangs at full suspension travel and pushes the car down.
            if (wheelCol.collider.GetGroundHit(out var CorrespondingGroundHit)) // если колёса в контакте с поверхностью
            {
                if (ActiveControl && carParticles.brakeParticlePerfab)
                {
                    // The particle object is created once per wheel and parented to the car, with
                    // a 3D AudioSource that carries its skid and surface sounds.
                    if (Particle[particleIndex] == null)
                    {
                        Particle[particleIndex] = Instantiate(carParticles.brakeParticlePerfab, wheelCol.wheel.position, Quaternion.identity);
                        Particle[particleIndex].name = "WheelParticle";
                        Particle[particleIndex].transform.parent = transform;

                        Particle[particleIndex].AddComponent<AudioSource>();
                        Particle[particleIndex].GetComponent<AudioSource>().maxDistance = 50f;
                        Particle[particleIndex].GetComponent<AudioSource>().spatialBlend = 1f;
                        Particle[particleIndex].GetComponent<AudioSource>().dopplerLevel = 5f;
                        Particle[particleIndex].GetComponent<AudioSource>().rolloffMode = AudioRolloffMode.Custom;
                    }

                    ParticleSystem part = Particle[particleIndex].GetComponent<ParticleSystem>();
                    part.gameObject.layer = 14;
                    var main = part.main;
                    var emission = part.emission;

                    // Wheel particles surface depending
                    bool grounded = false;
                    // Each surface entry whose tag matches the ground collider sets the clip,
                    // colour and grounded flag. If several entries match, the last one wins.
                    for (int i = 0; i < carSetting.hitGround.Length; i++)
                    {
                        if (CorrespondingGroundHit.collider.CompareTag(carSetting.hitGround[i].tag))
                        {
                            grounded = carSetting.hitGround[i].grounded;

                            if (brake || Mathf.Abs(CorrespondingGroundHit.sidewaysSlip) > 0.5f)
                            {
                                if (speed > 1f)
                                {
                                    Particle[particleIndex].GetComponent<AudioSource>().clip = carSetting.hitGround[i].brakeSound;
                                }
                                else if (Particle[particleIndex].GetComponent<AudioSource>().clip != carSetting.hitGround[i].groundSound && !Particle[particleIndex].GetComponent<AudioSource>().isPlaying)
                                {
                                    Particle[particleIndex].GetComponent<AudioSource>().clip = carSetting.hitGround[i].groundSound;
                                }
                            }
                            else if (Particle[particleIndex].GetComponent<AudioSource>().clip != carSetting.hitGround[i].groundSound && !Particle[particleIndex].GetComponent<AudioSource>().isPlaying)
                            {
                                Particle[particleIndex].GetComponent<AudioSource>().clip = carSetting.hitGround[i].groundSound;
                            }

                            main.startColor = carSetting.hitGround[i].brakeColor;
                        }
                    }

                    // On a grounded-type surface above 5 km/h without braking, dust runs
                    // continuously. Otherwise skid effects need the brake or a sideways slip above
                    // 0.6 while moving faster than 1 km/h.
                    if (grounded && speed > 5 && !brake)
                    {
                        emission.enabled = true;
                        Particle[particleIndex].GetComponent<AudioSource>().volume = 0.1f;
                        if (!Particle[particleIndex].GetComponent<AudioSource>().isPlaying)
                        {
                            Particle[particleIndex].GetComponent<AudioSource>().Play();
                        }
                    }
                    else
                    {
                        if ((brake || Mathf.Abs(CorrespondingGroundHit.sidewaysSlip) > 0.6f) && speed > 1f)
                        {
                            // Skid effects show on every wheel under reverse input, but only on
                            // rear wheels for brake or sideways slip.
                            if (accel < 0 || (brake || Mathf.Abs(CorrespondingGroundHit.sidewaysSlip) > 0.6f) && (wheelCol == _carWheels[2] || wheelCol == _carWheels[3]))
                            {
                                if (!Particle[particleIndex].GetComponent<AudioSource>().isPlaying) // чтобы не прерывать
                                {
                                    Particle[particleIndex].GetComponent<AudioSource>().Play();
                                }

                                emission.enabled = true;
                                Particle[particleIndex].GetComponent<AudioSource>().volume = 0.1f;
                            }
                        }
                        else
                        {
                            // Without skidding, emission stops and the volume fades out instead of
                            // cutting off.
                            emission.enabled = false;
                            Particle[particleIndex].GetComponent<AudioSource>().volume =
                                Mathf.Lerp(Particle[particleIndex].GetComponent<AudioSource>().volume, 0, Time.deltaTime * 10);
                        }
                    }
                }

                // Moves the wheel mesh so its bottom rests on the contact point. The gap is
                // measured along the car's up axis, divided by the x scale, minus the collider
                // radius. The result is clamped between -10 and posY so the mesh never rises above
                // its set-up height.
                lp.y -= Vector3.Dot(wheelCol.wheel.position - CorrespondingGroundHit.point, transform.TransformDirection(0, 1, 0) / transform.lossyScale.x) - wheelCol.collider.radius;
                lp.y = Mathf.Clamp(lp.y, -10f, wheelCol.posY);
                spinned |= wheelCol.IsDrivingWheel;
            }
            else
            {
                if (ActiveControl && Particle[particleIndex] != null)
                {
                    var emission = Particle[particleIndex].GetComponent<ParticleSystem>().emission;
                    emission.enabled = false;
                }

                // In the air the mesh drops to its start height minus the suspension distance.
                lp.y = wheelCol.startPos.y - carWheels.setting.Distance;

                // A downward force of 5000 is added for each airborne wheel, so the more wheels
                // leave the ground, the harder the car is pulled down.
                carRigid.AddForce(Vector3.down * 5000);
            }
            particleIndex++;

            wheelCol.wheel.localPosition = lp;
        }

        foreach (var wheelCol in _carWheels)
        {
            // Remote cars within 100 m (CamDistance under 10,000 squared metres) spin their meshes
            // from the synced body velocity, since their colliders get no torque here.
            if (!ActiveControl && CamDistance < 10_000) // если у чужой машинки включить интерполяцию
            {
                var m_body = m_photonRigidbodyView.m_Body;

                // This gives revolutions per second. For example, 10 m/s over a 2.42 m
                // circumference is about 4.1 rev/s, which becomes about 1490 degrees per second
                // below.
                float wheelRPM = m_body.velocity.magnitude / wheelCircumference;
                Vector3 relativeVelocity = transform.InverseTransformDirection(m_body.velocity);

                // The sign comes from the local forward velocity. Within ±0.1 m/s the wheels stop
                // turning, which avoids jitter when nearly still.
                if (relativeVelocity.z > 0.1f)
                {
                    wheelRPM *= 1; // 1
                }
                else if (relativeVelocity.z < -0.1f)
                {
                    wheelRPM *= -1; // move backwards -1
                }
                else
                {
                    wheelRPM = 0;
                }

                wheelCol.rotation = Mathf.Repeat(wheelCol.rotation + Time.deltaTime * wheelRPM * 360.0f, 360);

                if (wheelCol == _carWheels[2] || wheelCol == _carWheels[3]) // 3 4
                {
                    wheelCol.rotation2 = 0;
                }
                else if (relativeVelocity.z > 0) // 1 W 
                {
                    // Front wheels fake a steer angle from the yaw rate (60 degrees per rad/s,
                    // clamped to ±45). The sign flips when moving backwards so they point into the
                    // turn.
                    wheelCol.rotation2 = Mathf.Lerp(wheelCol.rotation2, Mathf.Clamp(m_body.angularVelocity.y * 60.0f, -45, 45), 0.1f);
                }
                else if (relativeVelocity.z < 0) // -1 S
                {
                    wheelCol.rotation2 = Mathf.Lerp(wheelCol.rotation2, Mathf.Clamp(-m_body.angularVelocity.y * 60.0f, -45, 45), 0.1f);
                }

                wheelCol.wheel.localRotation = Quaternion.Euler(wheelCol.rotation, wheelCol.rotation2, 0f);

                if (carBrakes.brake_L_Tsf && carBrakes.brake_R_Tsf)
                {
                    carBrakes.brake_L_Tsf.localRotation = Quaternion.Euler(0, _carWheels[0].rotation2, 0f);
                    carBrakes.brake_R_Tsf.localRotation = Quaternion.Euler(0, _carWheels[1].rotation2, 0f);
                }
            }
        }

        if (ActiveControl)
        {
            if (drivingWheelCount > 1)
            {
                // Averages the wheel figure over the driven wheels. With zero driven wheels the
                // sum stays 0.
                spinningWheels /= drivingWheelCount;
            }

            // apply torque to driving wheels
            motorRPM = 0.93f * motorRPM + 0.05f * Mathf.Abs(spinningWheels * carSetting.gears[currentGear]);
            // Smoothing blends 93% of the old value with 5% of the new one, so a steady input x
            // settles near 0.71x before the 1200–5600 clamp.
            if (motorRPM > 5600) { motorRPM = 5600; }
            if (motorRPM < 1200) { motorRPM = 1200; }

            int eff = (int)(motorRPM / efficiencyTableStep);

            if (eff >= efficiencyTable.Length) { eff = efficiencyTable.Length - 1; }
            if (eff < 0) { eff = 0; }

            // The gear ratio's sign carries into the torque: with default settings gear 0 gives
            // 400 × -5 × factor, which is negative torque for reverse.
            float motorTorque = curTorque * carSetting.gears[currentGear] * efficiencyTable[eff];

            foreach (var wheelCol in _carWheels)
            {
                WheelCollider wheelCollider = wheelCol.collider;

                if (wheelCol.IsDrivingWheel)
                {
                    // set wheel motor


                    if (Mathf.Abs(wheelCollider.rpm) > Mathf.Abs(wantedRPM))
                    {
                        // Wheels already spinning faster than the throttle target get no torque,
                        // which caps wheel speed.
                        wheelCollider.motorTorque = 0;
                    }
                    else
                    {
                        float prevMotorTorque = wheelCollider.motorTorque;

                        if (!brake && accel != 0 && !NeutralGear)
                        {
                            if ((speed < carSetting.LimitForwardSpeed && currentGear > 0)
                            || ((speed < carSetting.LimitBackwardSpeed) && currentGear == 0))
                            {
                                // Torque builds up over steps. A steady motorTorque T converges
                                // toward 10T, because the old value is kept at 90%.
                                wheelCollider.motorTorque = (prevMotorTorque * 0.9f) + motorTorque;
                            }
                            else
                            {
                                wheelCollider.motorTorque = 0;
                                // Past the speed limit for the current direction
                                // (LimitForwardSpeed in gears above 0, LimitBackwardSpeed in gear
                                // 0), drive is cut and 4000 brake torque is applied.
                                wheelCollider.brakeTorque = 4000;
                            }
                        }
                        else
                        {
                            wheelCollider.motorTorque = 0;
                        }
                    }
                }

                // update wheel steer angle

                if (brake || slip2 > 2)
                {
                    // While braking, or with slip2 above 2, the steer angle moves only 2% per step
                    // toward full lock.
                    wheelCollider.steerAngle = Mathf.Lerp(wheelCollider.steerAngle, steer * wheelCol.maxSteer, 0.02f);
                }
                else
                {
                    // The steer range shrinks with speed. With maxSteerAngle 45, full lock is 45
                    // degrees up to 45 km/h; at 90 km/h the divisor is 2, giving 22.5 degrees; the
                    // divisor is capped at 45.
                    float steerDivisor = Mathf.Clamp(speed / carSetting.maxSteerAngle, 1.0f, carSetting.maxSteerAngle);
                    wheelCollider.steerAngle = steer * (wheelCol.maxSteer / steerDivisor);
                }
            }

            shiftTime = Mathf.MoveTowards(shiftTime, 0.0f, 0.05f);
        }
    }

    /// <summary>
    /// Applies the chosen drivetrain to the player car only. Other cars keep the front and rear
    /// drive flags from SetupCarWheels.
    /// </summary>
    public void ChangeDrivingWheels()
    {
        if (IsPlayerCar)
        {
            switch (_wheelTypeChoise)
            {
                case WheelType.AWD:
                    _carWheels[0].IsDrivingWheel = true;
                    _carWheels[1].IsDrivingWheel = true;
                    _carWheels[2].IsDrivingWheel = true;
                    _carWheels[3].IsDrivingWheel = true;
                    break;
                case WheelType.RWD:
                    _carWheels[0].IsDrivingWheel = false;
                    _carWheels[1].IsDrivingWheel = false;
                    _carWheels[2].IsDrivingWheel = true;
                    _carWheels[3].IsDrivingWheel = true;
                    break;

                case WheelType.FWD:
                    _carWheels[0].IsDrivingWheel = true;
                    _carWheels[1].IsDrivingWheel = true;
                    _carWheels[2].IsDrivingWheel = false;
                    _carWheels[3].IsDrivingWheel = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Unknown values skip SetDrivetrainMode. ChangeDrivingWheels still runs, using whatever
    /// _wheelTypeChoise already holds.
    /// </summary>
    public void GetDriveTrainModeFromPrefs(int drivetrainModePref)
    {
        switch (drivetrainModePref)
        {
            case (int)WheelType.AWD:
                RCC_Customization.SetDrivetrainMode(this, WheelType.AWD);
                break;
            case (int)WheelType.RWD:
                RCC_Customization.SetDrivetrainMode(this, WheelType.RWD);
                break;
            case (int)WheelType.FWD:
                RCC_Customization.SetDrivetrainMode(this, WheelType.FWD);
                break;
        }

        ChangeDrivingWheels();
    }

    /// <summary>
    /// Moves the serialized centre of mass with speed, throttle and steering, then applies it to
    /// the rigidbody every step, including for inactive cars.
    /// </summary>
    void CarSetting_ShiftCenter()
    {
        if (ActiveControl)
        {
            // Backward latches once the car is nearly stopped, and stays set while the car remains
            // in gear 0.
            if (speed < 0.05f)
            {
                Backward = true;
            }

            if (currentGear == 0 && Backward)
            {
                // Reversing shifts the centre along z by accel × speed / 500, clamped to ±0.35.
                // For example, accel 1 at 100 km/h gives 0.2.
                carSetting.shiftCenter.z = Mathf.Clamp((0 - accel) * (speed / 50f) / 10 * -1, -0.35f, 0.35f);

                // With default gears the limit is -5 × -35 = 175 km/h. Below it, reverse input is
                // negated, so holding back in reverse drives instead of braking.
                if (speed < (carSetting.gears[0] * -35f))
                {
                    accel = -accel;
                }
            }
            else
            {
                Backward = false;
                if (currentGear > 0)
                {
                    // In a forward gear z is 0.1 plus accel × speed / 3000. For example, full
                    // throttle at 150 km/h gives 0.15.
                    carSetting.shiftCenter.z = 0.1f + ((accel * (speed / 100.0f)) / 30.0f);
                }
            }

            // Sideways shift grows with steering and speed. For example, full lock at 100 km/h
            // gives 0.25, and the cap is ±0.45.
            carSetting.shiftCenter.x = Mathf.Clamp(steer * (speed / 400f), -0.45f, 0.45f);

            if (carSetting.shiftCenter.x == 0)
            {
                // With no sideways shift (no steering, or standing still), the yaw rate is bled
                // off by 0.005 rad/s per step to stop slow spinning.
                float yawRate = Mathf.MoveTowards(carRigid.angularVelocity.y, 0, 0.005f);
                carRigid.angularVelocity = new Vector3(carRigid.angularVelocity.x, yawRate, carRigid.angularVelocity.z);
            }
        }

        carRigid.centerOfMass = carSetting.shiftCenter;
    }

    void Taillights_EmissionColor()
    {
        if (_taillights.taillightsRend && ActiveControl)
        {
            taillightsMaterial.EnableKeyword("_EMISSION"); // выходящий свет

            // Brake or reverse input lights the taillights red, scaled by the intensity setting;
            // otherwise emission is black.
            if (brake || accel < 0)
            {
                taillightsMaterial.SetColor("_EmissionColor", new Color(0.8f, 0, 0, 1) * _taillights.taillightsIntensity); // цвет при затормаживании
            }
            else
            {
                taillightsMaterial.SetColor("_EmissionColor", new Color(0, 0, 0, 1) * _taillights.taillightsIntensity); // без торможения
            }

            foreach (var reverseLight in carLights.reverseLights)
            {
                // Moving in gear 0 turns the reverse lights on at intensity 10 and also forces the
                // red taillight colour.
                if (speed > 0.1f && currentGear == 0)
                {
                    reverseLight.intensity = 10;
                    taillightsMaterial.SetColor("_EmissionColor", new Color(0.8f, 0, 0, 1) * _taillights.taillightsIntensity);
                }
                else
                {
                    reverseLight.intensity = 0;
                }
                
                reverseLight.enabled = reverseLight.intensity != 0;
            }
        }

        // Without a taillight renderer, only the reverse lights react, at intensity 4 and above
        // 0.2 km/h.
        if (!_taillights.taillightsRend && ActiveControl)
        {
            foreach (var reverseLight in carLights.reverseLights)
            {
                if (speed > 0.2f && currentGear == 0)
                {
                    reverseLight.intensity = 4;
                }
                else
                {
                    reverseLight.intensity = 0;
                }

                reverseLight.enabled = reverseLight.intensity != 0;
            }
        }
    }

    /// <summary>
    /// Runs every 2 s, and only for the locally owned car in multiplayer.
    /// </summary>
    void DisconnectOnHighVelocity()
    {
        if (GameManager.SingleMultiPref == GameProperties.MultiPlayer && photonView.IsMine)
        {
            if (carRigid.velocity.sqrMagnitude > 30_000) // машинка игрока разогналась свыше ~173 м/с, означает что игроку лагает, посему отключить
            {
                PhotonNetwork.Disconnect();
            }
        }
    }

    /// <summary>
    /// Stores the squared distance, so comparisons elsewhere must use squared values.
    /// </summary>
    private void DistanceToCamera() // вычислить расстояние от чужой машинки до игрока
    {
        CamDistance = (_carCamera.transform.position - transform.position).sqrMagnitude;
    }

    private void OnDrawGizmos()
    {
        // The gizmo matrix includes the car's scale, which is why positions below are divided by
        // the x scale.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
        Gizmos.color = new Color(1f, 0, 0, 0.4f);

        if (drawCubeGizmo)
        {
            Gizmos.DrawCube(Vector3.up / 2, new Vector3(2.3f, 1.5f, 5)); // size
        }

        if (drawCentreSphere)
        {
            // The centre of mass is divided by the x scale so the sphere lands at the same world
            // point the rigidbody uses.
            Gizmos.DrawSphere(carSetting.shiftCenter / transform.lossyScale.x, 0.01f); // центр не меняется при масштабе
        }

        Gizmos.color = new Color(1, 1, 0, 0.9f);
        if (drawViewGizmo)
        {
            foreach (var item in carSetting.cameraSwitchView)
            {
                // Camera view points are drawn at their local positions in the car's space.
                Gizmos.DrawSphere(item.localPosition, 0.1f);
            }
        }
    }

    /// <summary>
    /// Tuning shared by the physics code. FixedUpdate overwrites shiftCenter at runtime, and
    /// automaticGear is also set from prefs and key presses.
    /// </summary>
    [System.Serializable]
    public class CarSetting
    {
        public Transform carSteer;
        public HitGround[] hitGround;
        public List<Transform> cameraSwitchView;
        public float springs = 45000, dampers = 5000;
        public float targetPos = 0.8f; // target position for ground
        public float carPower = 400; // 400
        public float shiftPower = 500;
        public float brakePower = 100000;
        public Vector3 shiftCenter = new Vector3(0, -0.2f, 0);
        public float maxSteerAngle = 45;
        public float shiftDownRPM = 3800;
        public float shiftUpRPM = 4800;
        public float idleRPM = 1200;
        public float stiffness = 2f;
        public bool automaticGear = true;
        /// <summary>
        /// Index 0 is the reverse ratio, and higher indices are forward gears whose ratio falls as
        /// the gear rises. The upshift limit follows the array's length.
        /// </summary>
        public float[] gears = new float[] { -5, 5, 3.4f, 2.9f, 2.4f, 2f };
        /// <summary>
        /// Limits in km/h, compared against speed. The backward limit applies in gear 0 and the
        /// forward limit in higher gears.
        /// </summary>
        public float LimitBackwardSpeed = 260f, LimitForwardSpeed = 400;
    }

    /// <summary>
    /// One surface entry, matched by collider tag against the ground under each wheel.
    /// </summary>
    [System.Serializable]
    public class HitGround
    {
        public bool grounded;
        public AudioClip brakeSound;
        public AudioClip groundSound;
        public Color brakeColor;
        public string tag = "Street";
    }

    [System.Serializable]
    public class CarBody
    {
        public Transform carBody;
    }

    [System.Serializable]
    public class CarBrakes
    {
        public Transform brake_L_Tsf;
        public Transform brake_R_Tsf;

        public Transform brakeRL_Tsf;
        public Transform brakeRR_Tsf;
    }

    [System.Serializable]
    public class BrakeDiscs
    {
        public Transform brake_disc_L;
        public Transform brake_disc_R;
        public Transform brake_discRL;
        public Transform brake_discRR;
    }

    /// <summary>
    /// Wheel model transforms plus axle drive flags. SetupCarWheels copies the flags onto each
    /// WheelComponent.
    /// </summary>
    [System.Serializable]
    public class ConnectWheel
    {
        public Transform frontLeft;
        public Transform frontRight;
        public Transform rearLeft;
        public Transform rearRight;
        public bool frontWheelDrive = true;
        public bool rearWheelDrive = true;
    }

    /// <summary>
    /// Applied to all four colliders. Distance is both the suspension travel and the force
    /// application distance.
    /// </summary>
    [System.Serializable]
    public class WheelSetting
    {
        public float frontRadius = 0.365f;
        public float rearRadius = 0.385f;
        public float Weight = 1000;
        public float Distance = 0.1f;
        public Vector3 Center = new Vector3(0, 0.025f, 0);
    }

    [System.Serializable]
    public class CarWheels
    {
        public ConnectWheel wheels;
        public WheelSetting setting;
    }

    [System.Serializable]
    public class CarLights
    {
        public List<Light> reverseLights;
    }

    [System.Serializable]
    public class Taillights
    {
        public Renderer taillightsRend;
        public float taillightsIntensity = 1f;
    }

    [System.Serializable]
    public class CarSounds
    {
        public AudioSource nitro;
        public AudioSource switchGear;
    }

    [System.Serializable]
    public class CarParticles
    {
        public GameObject brakeParticlePerfab;
        public List<ParticleSystem> shiftParticles = new List<ParticleSystem>();
    }

    /// <summary>
    /// Stored as an int under the DriveTrainPref key, so these numbers must stay stable.
    /// </summary>
    public enum WheelType
    {
        AWD = 0, // полный
        RWD = 1, // задний
        FWD = 2  // передний
    }

    /// <summary>
    /// Runtime state for one wheel.
    /// </summary>
    [System.Serializable]
    public class WheelComponent
    {
        public Transform wheel;
        public WheelCollider collider;

        /// <summary>
        /// Local collider position at setup. The airborne drop height is measured from its y.
        /// </summary>
        [HideInInspector] public Vector3 startPos;
        /// <summary>
        /// rotation is the accumulated spin angle in degrees, and rotation2 is the smoothed visual
        /// steer angle.
        /// </summary>
        [HideInInspector] public float rotation, rotation2;

        [HideInInspector] public float maxSteer;

        /// <summary>
        /// Decides whether the wheel adds to the averaged engine speed and receives motor torque.
        /// </summary>
        public bool IsDrivingWheel;
        [HideInInspector] public float posY;
    }
}
