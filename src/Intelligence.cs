/// <summary>
/// How well the computer plays, from weakest to strongest. The settings slider stores the index of one of the
/// four levels (see Difficulty); Dull and MildlyIntelligent name the two lowest levels.
/// </summary>
public enum Intelligence
{
	Dimwit,
	GoodEnough,
	AboveAverage,
	Superlative,
	Dull = Dimwit,
	MildlyIntelligent = GoodEnough
}
