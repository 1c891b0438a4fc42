/*
 * Each physics step pushes the body along its local down axis; scaling by mass keeps the
 * acceleration independent of mass.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Gravitator : MonoBehaviour
{
	public float GravityScale = 1;
	
	private Transform _transform;
	
	
	private void Start()
	{
		_transform = transform;
	}
	
	private void FixedUpdate()
	{
		rigidbody.AddForce(-_transform.up * Level.Instance.GravityMagnitude * GravityScale * rigidbody.mass, ForceMode.Force);
	}
}
