/*
 * Wraps one DateTime as a value-type key whose equality, hash and text form all come from that
 * timestamp alone, so two keys with the same timestamp compare and hash as equal.
 */
using Renratix.Sauron.TeamPlay;
using System;

namespace Renratix.Sauron.TeamPlay
{
    [Serializable]
    public struct TournamentNotificationKey : IEquatable<TournamentNotificationKey>
    {
		internal TournamentNotificationKey(DateTime timestamp) {
			Timestamp = timestamp;
		}
		internal DateTime Timestamp;

        #region object overrrides
        public override bool Equals(object obj)
        {
			// Null or any other type gives false; a boxed key is unboxed and compared by
			// timestamp.
			if (obj is TournamentNotificationKey)
				return Equals((TournamentNotificationKey) obj);
			else
				return false;
        }

		public bool Equals(TournamentNotificationKey other)
		{
			return Timestamp == other.Timestamp;
		}

        public static bool operator ==(TournamentNotificationKey a, TournamentNotificationKey b)
        {
			return a.Timestamp == b.Timestamp;
        }

        public static bool operator !=(TournamentNotificationKey a, TournamentNotificationKey b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Hashing the timestamp alone keeps equal keys hashing alike, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
			return Timestamp.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("[TournamentNotificationKey: {0}]", Timestamp);
        }
        #endregion
    }
}
