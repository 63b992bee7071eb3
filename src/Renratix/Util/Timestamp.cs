using System;

namespace Renratix.Util
{
	public class Timestamp
	{
		public enum TimestampType
		{
			ServerTime = 1,
			WallClockTime = 2,
			TimeSinceNow = 3,
			ElapsedRealtime = 4
		}

		public long TimestampMillis { get; private set; }
		public TimestampType TimeType { get; private set; }

		/// <summary>
		/// The monotonic reading this value came from, or 0 when it was not given.
		/// </summary>
		public long ElapsedRealtimeTimestamp { get; private set; }

		
		public Timestamp( long timestamp, TimestampType timeType )
			: this( timestamp, 0, timeType )
		{
		}
		
		public Timestamp( long timestamp, long elapsedRealtimeTimestamp, TimestampType timeType )
		{
			TimestampMillis = timestamp;
			ElapsedRealtimeTimestamp = elapsedRealtimeTimestamp;
			TimeType = timeType;
			
			// For monotonic timestamps, the value itself is the monotonic reading, so any passed
			// value is overridden.
			if( timeType == TimestampType.ElapsedRealtime )
				ElapsedRealtimeTimestamp = timestamp;
		}
		
		public static Timestamp NewElapsedRealtimeTimestamp()
		{
			return new Timestamp( TimeManager.GetElapsedRealtime(), TimestampType.ElapsedRealtime );
		}
		
		public static Timestamp NewCurrentWallClockTimestamp()
		{
			return new Timestamp( TimeManager.CurrentTimeMillis(), TimestampType.WallClockTime );
		}
		
		/// <summary>
		/// Convert an ElapsedRealTime timestamp (the time in millis since the product has been booted)
		/// into the target timebase to the equivalent things for comparison/display
		/// An ERT timestamp is basically a TIME_SINCE_NOW timestamp but since our reference change 
		/// could skew the results, parametrize that out
		/// </summary>
		/// <param name="referenceTimestamp">The reference time of the target timebase</param>
		/// <param name="actualTimestamp">The actual time in the target timebase</param>
		/// <param name="newTimeType">The type of timestamp to convert into.</param>
		public Timestamp Convert( long referenceTimestamp, long actualTimestamp, TimestampType newTimeType )
		{
			if( TimeType != TimestampType.ElapsedRealtime )
			{
				// Not sure if we'll ever hit this, but it seems smart to leave something in there to catch it in the future
				Log.TagW( "Timestamp", "Attempt to covert non-ElapsedRealtime timestamp" );
				// Returns the same instance unchanged.
				return this;
			}
			
			long convertedTimestamp;
			if( newTimeType == TimestampType.TimeSinceNow )
			{
				// Example: a reference of 10000 and this value at 7000 give 3000 ms ago.
				convertedTimestamp = referenceTimestamp - this.TimestampMillis;
			}
			else // Don't support converting to ERT
			{
				convertedTimestamp = this.TimestampMillis - referenceTimestamp + actualTimestamp;
			}
			
			// Keeps the original monotonic reading alongside the converted value.
			return new Timestamp( convertedTimestamp, this.TimestampMillis, newTimeType );
		}
		
		// this is just a simple check to see if the timestamp is what we want. We shouldn't need to verify that the user hasn't edited the save file - they're using
		// this client inteded. Just need to know if is corrupt or not, 
		public long Check()
		{
			int type = (int)TimeType;
			// Type plus whole seconds. For example, 1,700,000,000,123 ms as ServerTime gives
			// 1,700,000,001.
			return (type + (TimestampMillis / 1000));
		}
		
		public override string ToString()
		{
			return "Timestamp: " + TimestampMillis + " - " + TimeType;
		}
		
		public override int GetHashCode()
		{
			// Timestamps that are Equal always share a Check value, so equal objects hash alike.
			// Large values are truncated by the cast to int.
			return (int)Check();
		}
		
		public override bool Equals( object other )
		{
			if( other is Timestamp )
			{
				Timestamp otherTimestamp = (Timestamp)other;
				return this.TimestampMillis == otherTimestamp.TimestampMillis && this.TimeType == otherTimestamp.TimeType && this.ElapsedRealtimeTimestamp == otherTimestamp.ElapsedRealtimeTimestamp;
			}
			
			return false;
		}
	}
}
