using System.Linq;
using UnityEngine;

/// <summary>
/// Dents the car's body meshes around the point of a collision; Repair restores them.
/// </summary>
public class PlayerCar_MeshDamage : MonoBehaviour
{
    public MeshFilter[] bodyMeshes;
    public float damageRadius = 0.5f;
    /// <summary>
    /// Dent depth per m/s of impact, at most maxDamage.
    /// </summary>
    public float damageMultiplier = 0.01f;
    public float maxDamage = 0.2f;

    private Vector3[][] originalVertices;

    private void Start()
    {
        originalVertices = new Vector3[bodyMeshes.Length][];

        for (int i = 0; i < bodyMeshes.Length; i++)
            originalVertices[i] = (Vector3[])bodyMeshes[i].mesh.vertices.Clone();
    }

    private void OnCollisionEnter(Collision collision)
    {
        float depth = Mathf.Min(collision.relativeVelocity.magnitude * damageMultiplier, maxDamage);

        foreach (MeshFilter meshFilter in bodyMeshes)
        {
            Vector3[] vertices = meshFilter.mesh.vertices;

            foreach (ContactPoint contact in collision.contacts)
            {
                Vector3 point = meshFilter.transform.InverseTransformPoint(contact.point);
                Vector3 hit = vertices.OrderBy(vertex => Vector3.Distance(vertex, point)).First();

                // The hit lands on the vertex nearest the contact; vertices around it move toward
                // the mesh centre, less the farther they lie.
                for (int v = 0; v < vertices.Length; v++)
                {
                    float distance = Vector3.Distance(vertices[v], hit);

                    if (distance < damageRadius)
                        vertices[v] -= vertices[v].normalized * depth * (1 - distance / damageRadius);
                }
            }

            meshFilter.mesh.vertices = vertices;
        }
    }

    public void Repair()
    {
        for (int i = 0; i < bodyMeshes.Length; i++)
            bodyMeshes[i].mesh.vertices = (Vector3[])originalVertices[i].Clone();
    }
}
