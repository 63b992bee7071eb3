using System;

namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// A cache of session objects by ID that fetches what it does not hold.
	/// </summary>
	public interface ITeamPlayObjectFactory<TID, TValue, TFetchHint>
		where TValue : SessionObject
	{
		TValue GetCached(TID objectID);

		void Get(TID objectID, DateTime timeRequirement, TFetchHint fetchHint, TeamPlayCallback<TValue> callback);

		TValue GetCachedOrCreateNew(TID objectID);

		void Retain(TID objectID, TValue value);

		bool Release(TID objectID);
	}
}
