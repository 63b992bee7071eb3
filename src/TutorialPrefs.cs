/// <summary>
/// The tutorial steps a player has seen, in the order they were added; Stats keeps one flag per value.
/// </summary>
public enum TutorialPrefs
{
	ChooseCountStyleMessage,
	SkipCountMessage,
	PegFade,
	ScoringFade,
	CutDeckDealerMessage,
	CutDeckStarterMessage,
	HeelsFade,
	MoveToPlayMessage,
	CountingFade,
	MoreHelpDialog,
	TutorialPlayMore
}
