/*
 * Players cached by ulong ID, plus local-player creation and reset.
 */
namespace Renratix.Sauron.TeamPlay
{
	public interface IPlayerFactory : ITeamPlayObjectFactory<ulong, Player, PlayerFetchContext>
	{
		LocalPlayer GetCachedOrCreateNewLocalPlayer(ulong localPlayerID);

		void ResetLocalPlayer();
	}
}
