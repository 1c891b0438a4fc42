using UnityEngine;
using System.Collections;

/// <summary>
/// When powered, turns the movable body it is hinged to half a turn about its own forward axis.
/// </summary>
public class Flipper : MonoBehaviour
{
	public float FlipDuration = 1.0f;

	private Transform _flippee;
	private bool _isFlipping;
	private Vector3 _endPosition;
	private Quaternion _endRotation;

	public Transform Flippee
	{
		get
		{
			return _flippee;
		}
	}

	/// <summary>
	/// The root of the first body, in this flipper's dimension, whose collider holds the flipper.
	/// </summary>
	public void FindFlippee()
	{
		_flippee = null;

		foreach(Rigidbody body in FindObjectsOfType<Rigidbody>())
		{
			if(body.GetDimension() != this.GetDimension() || body.collider == null)
				continue;

			if(body.collider.bounds.Contains(transform.position))
			{
				_flippee = body.transform.root;
				return;
			}
		}
	}

	/// <summary>
	/// Stops a running flip; unless immediate, the flippee is first put at the flip's end.
	/// </summary>
	public void StopFlipping(bool immediate)
	{
		if(!_isFlipping)
			return;

		StopCoroutine("FlipAsync");
		_isFlipping = false;

		if(!immediate && _flippee != null)
		{
			_flippee.position = _endPosition;
			_flippee.rotation = _endRotation;
		}
	}

	void OnPowered()
	{
		FindFlippee();

		if(_flippee == null)
			return;

		StopFlipping(false);
		StartCoroutine("FlipAsync");
	}

	IEnumerator FlipAsync()
	{
		_isFlipping = true;

		Vector3 pivot = transform.position;
		Vector3 axis = transform.forward;
		Vector3 startPosition = _flippee.position;
		Quaternion startRotation = _flippee.rotation;
		Quaternion halfTurn = Quaternion.AngleAxis(180.0f, axis);
		_endPosition = pivot + halfTurn * (startPosition - pivot);
		_endRotation = halfTurn * startRotation;

		float timePassed = 0.0f;
		while(timePassed < FlipDuration)
		{
			timePassed += Time.deltaTime;
			Quaternion turn = Quaternion.AngleAxis(180.0f * Mathf.Clamp01(timePassed / FlipDuration), axis);
			_flippee.position = pivot + turn * (startPosition - pivot);
			_flippee.rotation = turn * startRotation;
			yield return null;
		}

		_isFlipping = false;
	}
}
