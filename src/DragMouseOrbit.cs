/*
 * Orbits this camera around a target while the left mouse button drags inside the central part of
 * the screen, and zooms with the scroll wheel there. LateUpdate turns drag input into yaw and
 * pitch velocities, adds them to the stored angles, clamps pitch and places the camera at the
 * current distance behind the target. The velocities then decay toward zero, so the orbit glides
 * to a stop after the drag ends. A linecast from the target to the camera shortens the distance
 * when geometry lies between them.
 */
using UnityEngine;

public class DragMouseOrbit : MonoBehaviour 
{
	public Transform target;
    /// <summary>
    /// Current orbit distance; zoom and the linecast both change it, and it also scales the yaw
    /// speed.
    /// </summary>
    private float camera1Distance = 4.5f;
    private readonly float xSpeed = 5f;
    private readonly float ySpeed = 5f;
    public float xSpeedWebGl = 5f;
    public float ySpeedWebGl = 5f;
    public float scrollWheelWebGl = 3f;
    private readonly float yMinLimit = 2f;
    private readonly float yMaxLimit = 30f;
    public float distanceMin = 3.5f;
    public float distanceMax = 6f;

	float rotationYAxis = 0.0f;
	float rotationXAxis = 0.0f;
	
	float velocityX = 0.0f;
	float velocityY = 0.0f;
	
	private readonly float smoothTime = 10f;

	Vector3 mouse_Pos;
	
	void Start ()
	{
		Vector3 angles = transform.eulerAngles;
		rotationYAxis = angles.y;
		rotationXAxis = angles.x;
		
		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>())
		{
			GetComponent<Rigidbody>().freezeRotation = true;
		}
    }

	// Only move the camera after everything has been updated to prevent wiggling
	// Only move when the left mouse button is pressed
	void LateUpdate ()
	{
	    if (target)
	    {
	        // Viewport coordinates run from 0 to 1 across the screen, so the checks below are
	        // fractions of screen size.
	        mouse_Pos = GetComponent<Camera>().ScreenToViewportPoint(Input.mousePosition);

	        if (Input.GetMouseButton(0))
	        {
	            // Drag counts only in the central band (x 0.2–0.8, y 0.3–0.7). With distance 4.5
	            // and a mouse X axis of 1, yaw velocity grows by 5 × 1 × 4.5 × 0.1 = 2.25 degrees.
	            if (mouse_Pos.x > 0.2f && mouse_Pos.x < 0.8f && mouse_Pos.y > 0.3f && mouse_Pos.y < 0.7f)
	            {
	                velocityX += xSpeed * Input.GetAxis("Mouse X") * camera1Distance * 0.1f;
	                velocityY += ySpeed * Input.GetAxis("Mouse Y") * 0.2f;
	            }
	        }

	        rotationYAxis += velocityX;
	        rotationXAxis -= velocityY;

	        // Pitch is held between 2 and 30 degrees, so the camera stays above the target's
	        // horizon.
	        rotationXAxis = ClampAngle(rotationXAxis, yMinLimit, yMaxLimit);

	        var rotation = Quaternion.Euler(rotationXAxis, rotationYAxis, 0);

	        if (mouse_Pos.x > 0.2f && mouse_Pos.x < 0.8f && mouse_Pos.y > 0.3f && mouse_Pos.y < 0.7f)
	        {
	            // With no scroll input this still clamps the distance back into 3.5–6 whenever the
	            // pointer is in the central band.
	            camera1Distance =
	                Mathf.Clamp(camera1Distance - Input.GetAxis("Mouse ScrollWheel") * 3f, distanceMin, distanceMax);
	        }

	        var raycastHit = Physics.Linecast(target.position, transform.position, out var hit); // Обнаружение объектов между целью и камерой

	        if (raycastHit)
	        {
	            // The hit distance is measured from the target, so the camera lands on the
	            // blocking surface, and the value is kept for later frames.
	            camera1Distance = hit.distance;
	        }

	        var negDistance = new Vector3(0.0f, 0.0f, -camera1Distance);
	        // Rotating (0, 0, -distance) puts the camera that far behind the target along its view
	        // direction.
	        var position = rotation * negDistance + target.position;

	        transform.rotation = rotation;
	        transform.position = position;

	        // At 60 fps the lerp factor is about 0.167, keeping roughly 83% of the velocity each
	        // frame; once deltaTime × 10 reaches 1 the velocity drops straight to zero.
	        velocityX = Mathf.Lerp(velocityX, 0, Time.deltaTime * smoothTime);
	        velocityY = Mathf.Lerp(velocityY, 0, Time.deltaTime * smoothTime);
	    }
    }

    /// <summary>
    /// Wraps by 360 at most once, then clamps; 370 becomes 10 and stays 10 within 2–30.
    /// </summary>
    public static float ClampAngle (float angle, float min, float max)
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}

}
