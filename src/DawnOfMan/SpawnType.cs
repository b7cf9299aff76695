namespace DawnOfMan
{
	/// <summary>
	/// How ActionSpawn places animals at a position.
	/// </summary>
	public enum SpawnType
	{
		Auto,
		Leader,
		Follower
	}
}
