/*
 * Spins its object about the local forward axis at speed degrees per second.
 */
using UnityEngine;

public class MenuSpin : MonoBehaviour
{
	public float speed = 50.0f;
	void Start () {
	
	}
	

	void FixedUpdate ()
	{
		transform.Rotate(Vector3.forward,speed*Time.deltaTime);
		
	
	}
}
