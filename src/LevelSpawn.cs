using UnityEngine;

/// <summary>
/// Where the player enters the level. Its dimension is the one the player starts in.
/// </summary>
public class LevelSpawn : MonoBehaviour
{
	public GameObject PlayerPrefab;
	public Transform SpawnPoint;

	private static LevelSpawn _instance;

	public static LevelSpawn Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if(_instance == this)
			_instance = null;
	}

	/// <summary>
	/// Creates the player at the spawn point, facing as this spawn does, in this spawn's dimension.
	/// </summary>
	public Player SpawnPlayer()
	{
		GameObject playerGo = Instantiate(PlayerPrefab, SpawnPoint.position, transform.rotation) as GameObject;
		playerGo.SetDimension(this.GetDimension(), true);
		playerGo.name = PlayerPrefab.name;

		return playerGo.GetComponent<Player>();
	}
}
