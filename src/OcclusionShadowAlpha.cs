/*
 * Fades a projector's shadow by how far a short ray from an origin transform travels before
 * hitting a masked surface. Start gives the projector its own copy of its material, so alpha
 * changes do not alter the shared asset, and OnDestroy destroys that copy.
 */
using UnityEngine;

public class OcclusionShadowAlpha : MonoBehaviour
{
    public Transform RaycastOriginOcclusion;
    public LayerMask m_raycastMask = -1;
    [HideInInspector] [SerializeField] float shadowAlpha = 0.6f;
    readonly float shadowAlphaMultiplier = 2.5f;

    Projector m_projector;
    [SerializeField,HideInInspector]
    Material projectorMaterial;
    Material instanceMaterial;
    [SerializeField, HideInInspector]
    bool raycastHit;
    [HideInInspector] [SerializeField] float hitDistance;

    void Start()
    {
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
        raycastHit = Physics.Raycast(RaycastOriginOcclusion.position, RaycastOriginOcclusion.forward, out var hit, 1f, m_raycastMask);

        if (raycastHit)
        {
            hitDistance = hit.distance;

            // The ray reaches only 1 unit; at 0.2 units alpha is 0.5, and from 0.4 units on it is
            // 0. On a miss the last alpha stays.
            shadowAlpha = Mathf.Lerp(1, 0, hitDistance * shadowAlphaMultiplier);
            instanceMaterial.SetFloat("_Alpha", shadowAlpha);
        }
    }
}
