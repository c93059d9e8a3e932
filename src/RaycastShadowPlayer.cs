/*
 * Keeps a shadow renderer under a car by raycasting from an origin transform each physics step. On
 * a hit the shadow is placed at the hit point, slightly lifted, tilted to the surface normal and
 * faded with distance; on a miss its alpha is set to 0 so it disappears. The renderer is fetched
 * in Awake and its material is copied in Start, so alpha changes stay on this object; OnDestroy
 * destroys the copy.
 */
using UnityEngine;

public class RaycastShadowPlayer : MonoBehaviour
{
    public Transform carTransform;
    public Transform RaycastOriginOcclusion;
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
    RaycastHit hit;

    void Awake()
    {
        m_renderer = this.GetComponent<Renderer>();
        m_renderer.enabled = true;
    }

    void Start()
    {
        rendererMaterial = m_renderer.sharedMaterial;
        instanceMaterial = new Material(rendererMaterial) { name = rendererMaterial.name + " (Instance)" };
        m_renderer.material = instanceMaterial;
        // Lifts the shadow 0.08 units above the hit point so it sits on the surface rather than
        // inside it.
        shadowOffset = new Vector3(0f, 0.08f,0f); 
    }

    void OnDestroy()
    {
        Destroy(instanceMaterial);
    }

    void FixedUpdate()
    {
        raycastHit = Physics.Raycast(RaycastOriginOcclusion.position, RaycastOriginOcclusion.forward, out hit, 6, m_raycastMask);

        if (raycastHit)
        {
            // Forward follows the car's heading while up leans to the surface normal, so the
            // shadow lies on slopes.
            shadowRotation = Quaternion.LookRotation(carTransform.forward, hit.normal);
            this.transform.SetPositionAndRotation(hit.point + shadowOffset, shadowRotation);
            // Multiplier 0.25 gives alpha 0.5 at 2 units and 0 from 4 units; the ray reaches 6.
            shadowAlpha = Mathf.Lerp(1, 0, hit.distance * shadowAlphaMultiplier);
            instanceMaterial.SetFloat("_Alpha", shadowAlpha);
        }

        else
        {
            instanceMaterial.SetFloat("_Alpha", 0f);
        }
    }
}
