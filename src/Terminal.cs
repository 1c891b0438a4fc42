using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A console the player uses to send a pulse down the wire that starts at it. Every pulse in flight
/// is recorded, so the network counts as busy until the last one is gone.
/// </summary>
public class Terminal : MonoBehaviour
{
	#region Fields

	public float OpenDuration = 0.5f;

	private static List<Pulse> _dispatches = new List<Pulse>();

	private bool _isFocused;
	private float _openness;

	#endregion


	#region Events

	public event TerminalActivatedHandler Activated;

	#endregion


	#region Properties

	public bool IsFocused
	{
		get
		{
			return _isFocused;
		}
		set
		{
			_isFocused = value;
		}
	}

	/// <summary>
	/// 0 when closed, 1 when fully open.
	/// </summary>
	public float Openness
	{
		get
		{
			return _openness;
		}
	}

	public static bool IsNetworkBusy
	{
		get
		{
			return _dispatches.Count > 0;
		}
	}

	#endregion


	#region Dispatches

	public static void RegisterDispatch(Pulse pulse)
	{
		_dispatches.Add(pulse);
	}

	public static void UnregisterDispatch(Pulse pulse, bool destroy)
	{
		_dispatches.Remove(pulse);

		if(destroy && pulse != null)
			Destroy(pulse.gameObject);
	}

	public static void ClearDispatches()
	{
		_dispatches.Clear();
	}

	#endregion


	#region Methods

	void Update()
	{
		_openness = Mathf.Clamp01(_openness + (_isFocused ? 1.0f : -1.0f) * Time.deltaTime / OpenDuration);
	}

	/// <summary>
	/// Sends a pulse, in this terminal's dimension, down the End wire that starts here.
	/// </summary>
	public void Activate(bool ignoreFocus)
	{
		GameObject pulsePrefab = Resources.Load<GameObject>("pulse");
		Pulse pulse = (Instantiate(pulsePrefab, transform.position, Quaternion.identity) as GameObject).GetComponent<Pulse>();
		pulse.name = pulsePrefab.name;
		pulse.SetDimension(this.GetDimension(), true);
		pulse.SourceTerminal = this;
		RegisterDispatch(pulse);
		Pulse.Generation = 0;

		foreach(Wire wire in FindObjectsOfType<Wire>())
		{
			if(wire.Shape == WireShape.End && wire.GetDimension() == this.GetDimension() && Vector3.Distance(wire.transform.position, transform.position) <= 0.01f)
			{
				wire.AcceptIncomingPulse(pulse, wire.transform.forward);
				break;
			}
		}

		if(Activated != null)
			Activated(this, ignoreFocus);
	}

	#endregion
}
