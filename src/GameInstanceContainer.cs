/// <summary>
/// What one game scene leaves for the next; static, so it is kept across scene loads.
/// </summary>
public class GameInstanceContainer
{
	public static readonly GameInstanceContainer Instance = new GameInstanceContainer();

	/// <summary>
	/// Set for a rematch: the next game scene starts play without its intro.
	/// </summary>
	public bool SkipIntro { get; set; }
}
