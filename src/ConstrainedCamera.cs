/*
 * Follows the target at a fixed offset, keeps the desired position inside the min/max box, and
 * eases toward it each frame.
 */
using UnityEngine;

public class ConstrainedCamera : MonoBehaviour {

	public Transform target;			
	public Vector3 offset;				
	public Vector3 min;					
	public Vector3 max;						
	public float smoothing = 5f;		

	void Start () 
	{
		
	}
	
	void LateUpdate ()
	{
		Vector3 pos = target.position + offset;
		
		pos.x = Mathf.Clamp(pos.x, min.x, max.x);
		pos.y = Mathf.Clamp(pos.y, min.y, max.y);
		pos.z = Mathf.Clamp(pos.z, min.z, max.z);
		
		// The step is smoothing × deltaTime of the remaining distance; 5 at 60 fps moves about 8%
		// per frame.
		transform.position = Vector3.Lerp(transform.position, pos, smoothing * Time.deltaTime);
	}
}
