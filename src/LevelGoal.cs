using UnityEngine;

/// <summary>
/// The level's exit. Reached is raised once, the first frame the living player comes within
/// ReachRadius of it.
/// </summary>
public class LevelGoal : MonoBehaviour
{
	public float MarkerHeight;
	public float ReachRadius = 0.5f;

	private static LevelGoal _instance;
	private bool _isReached;

	public static LevelGoal Instance
	{
		get
		{
			return _instance;
		}
	}

	public event LevelGoalReachedHandler Reached;

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if(_instance == this)
			_instance = null;
	}

	void Update()
	{
		Player player = Player.Instance;

		if(_isReached || player == null || player.LifeState != PlayerLifeState.Alive)
			return;

		if(Vector3.Distance(player.transform.position, transform.position) <= ReachRadius)
		{
			_isReached = true;

			if(Reached != null)
				Reached();
		}
	}
}
