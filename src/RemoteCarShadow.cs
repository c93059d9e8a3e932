/*
 * Places a remote car's shadow on the ground below a ray origin. Update casts the ray up to 12
 * units and stores the result in fields, and LateUpdate then moves and fades the shadow from that
 * stored hit. Start copies the renderer's material so alpha writes stay on this object, and
 * OnDestroy destroys the copy.
 */
using UnityEngine;

public class RemoteCarShadow : MonoBehaviour
{
    public Transform carTransform;
    public Transform RaycastOriginMain;
    public LayerMask m_raycastMask = -1;
    [SerializeField]
    [HideInInspector]
    Renderer m_renderer;
    [SerializeField]
    [HideInInspector] float shadowAlpha = 0.6f;
    [SerializeField]
    [HideInInspector]
    Quaternion shadowRotation;
    [SerializeField]
    [HideInInspector]
    Vector3 shadowOffset;
    [SerializeField]
    [HideInInspector]
    Material rendererMaterial;
    Material instanceMaterial;
    [SerializeField]
    [HideInInspector]
    bool raycastHit = true;
    readonly float shadowAlphaMultiplier = 0.25f;
    [SerializeField]
    [HideInInspector]
    float hitDistance;
    [SerializeField]
    [HideInInspector]
    RaycastHit hit;

    void Start()
    {
        m_renderer = this.GetComponent<Renderer>();
        rendererMaterial = m_renderer.sharedMaterial;
        instanceMaterial = new Material(rendererMaterial) { name = rendererMaterial.name + " (Instance)" };
        m_renderer.material = instanceMaterial;
        shadowOffset = new Vector3(0f, 0.06f, 0f);

    }

    void OnDestroy()
    {
        Destroy(instanceMaterial);
    }

    private void Update()
    {
        // The hit is kept in a field because LateUpdate reads it later in the same frame.
        raycastHit = Physics.Raycast(RaycastOriginMain.position, RaycastOriginMain.forward, out hit, 12, m_raycastMask);
    }

    void LateUpdate()
    {
        // On a miss nothing changes, so the shadow stays at its last position and alpha.
        if (raycastHit)
        {
            // The origin's up vector serves as forward, with the surface normal as up.
            shadowRotation = Quaternion.LookRotation(RaycastOriginMain.up, hit.normal);
            this.transform.SetPositionAndRotation(hit.point + shadowOffset, shadowRotation);

            // At 2 units alpha is 0.5; from 4 units on it is 0, though hits reach up to 12.
            shadowAlpha = Mathf.Lerp(1, 0, hit.distance * shadowAlphaMultiplier);
            instanceMaterial.SetFloat("_Alpha", shadowAlpha);

        }
    }
}
