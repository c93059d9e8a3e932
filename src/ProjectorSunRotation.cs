/*
 * Moves a projector to hover 3 units above a target, aiming straight down, and fades its shadow by
 * the target's height above the surface below. Each physics step repositions the projector, then
 * casts a ray down from a separate origin for up to 20 units. Start copies the projector's
 * material so alpha writes stay on this instance, and OnDestroy releases it.
 */
using UnityEngine;

public class ProjectorSunRotation : MonoBehaviour
{
    public Transform ProjectorTarget;
    public Transform RaycastOriginMain;
    [HideInInspector][SerializeField] Vector3 projectorHeight;
    [SerializeField,HideInInspector]
    Vector3 projectorPosition;
    [HideInInspector] [SerializeField] Quaternion projectorRotation;
    public LayerMask m_raycastMask = -1;
    [HideInInspector] [SerializeField] float shadowAlpha = 0.6f;
    readonly float shadowAlphaMultiplier = 0.1f;

    Projector m_projector;
    [SerializeField,HideInInspector]
    Material projectorMaterial;
    Material instanceMaterial;
    [SerializeField, HideInInspector]
    bool raycastHit;
    [HideInInspector] [SerializeField] float hitDistance;

    void Start()
    {
        projectorHeight = new Vector3(0, 3f, 0);
        m_projector = this.GetComponent<Projector>();
        projectorMaterial = m_projector.material;
        instanceMaterial = new Material(projectorMaterial) { name = projectorMaterial.name + " (Instance)" };
        m_projector.material = instanceMaterial;
    }

    void OnDestroy()
    {
        Destroy(instanceMaterial);
    }

    void FixedUpdate()
    {
        // Forcing the origin to face down makes its forward ray point straight at the ground.
        RaycastOriginMain.rotation = Quaternion.LookRotation(Vector3.down);
        projectorPosition = ProjectorTarget.position + projectorHeight;
        // Using the target's forward as the up hint turns the projected image with the target's
        // heading.
        projectorRotation = Quaternion.LookRotation(Vector3.down, ProjectorTarget.forward);
        this.transform.SetPositionAndRotation(projectorPosition, projectorRotation);
        raycastHit = Physics.Raycast(RaycastOriginMain.position, RaycastOriginMain.forward, out var hit, 20, m_raycastMask);

        if (raycastHit)
        {
            hitDistance = hit.distance;

            // With multiplier 0.1 a 5-unit drop gives alpha 0.5 and 10 units or more gives 0; a
            // miss keeps the last alpha.
            shadowAlpha = Mathf.Lerp(1, 0, hitDistance * shadowAlphaMultiplier);
            instanceMaterial.SetFloat("_Alpha", shadowAlpha);
        }
    }
}
