/*
 * Each frame, moves this object to the character's position mirrored through the plane by negating
 * the z coordinate in the plane's local space.
 */
using UnityEngine;

public class ControlProbe : MonoBehaviour
{
    public Transform plane;
    public Transform character;
    public Vector3 playerLocalPos;

    private void Start()
    {
    }

    private void Update()
    {
        playerLocalPos = plane.InverseTransformPoint(character.position);
        playerLocalPos = new Vector3(playerLocalPos.x, playerLocalPos.y, -playerLocalPos.z);
        transform.position = plane.TransformPoint(playerLocalPos);
    }
}
