/// <summary>
/// How fast the game animates; the settings slider stores the index.
/// </summary>
public enum GameSpeed
{
	Slow,
	Medium,
	Fast
}
