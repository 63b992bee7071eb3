/// <summary>
/// Card faces by their number, an ace being one.
/// </summary>
public enum Face
{
	One = 1,
	Two,
	Three,
	Four,
	Five,
	Six,
	Seven,
	Eight,
	Nine,
	Ten,
	Jack,
	Queen,
	King
}
