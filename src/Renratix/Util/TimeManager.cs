using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalsaVio.Components;
using UnityEngine;

namespace Renratix.Util
{
	public class TimeManager
	{
		// Milliseconds since the system started, unaffected by wall-clock changes.
		private static long CSGetMonotonicTime() { return Environment.TickCount64; }

		public const string TimestampChangedNotification = "CSTimeManagerTimestampChanged";
		public const string TimestampSourceKey = "source";
		
		public const string SourceNTP = "ntp";
		/// <summary>
		/// Key that ConvertElapsedRealtime falls back to for a null or unknown source, so the
		/// constructor always registers it.
		/// </summary>
		public const string SourceWallClock = " wallClock";
		
		// For synchronizing the reference dictionaries
		private object referencesLockObject = new object();
		private Dictionary<string, ReferenceTimestamp> references;

		
		/// <summary>
		/// Backoff table indexed by the failureIndex computed in NtpTimeUpdated. A higher index
		/// means a longer wait before the next query.
		/// </summary>
		private static readonly float[] NtpUpdateIntervals = new float[] { 1*60, 2*60, 3*60, 6*60, 12*60, 24*60, 48*60 };
		
		
		private class ReferenceTimestamp
		{
			public Timestamp actualTimestamp;
			public long referenceTimestamp;

			public ReferenceTimestamp( Timestamp actualTimestamp, long referenceTimestamp )
			{
				this.actualTimestamp = actualTimestamp;
				this.referenceTimestamp = referenceTimestamp;
			}
		}
		
#region NTP Clock Update
		private object managerlockObject = new object();
		
		/// <summary>
		/// Created once on the first start and reused afterwards, so the completion handler is
		/// attached only once.
		/// </summary>
		private SNTPClient ntpClock;
		private bool ntpClockRunning;

		private bool stopNTPClock;
		
		private int ntpOffsetIndex = 0;
		private double[] recentNtpOffsets = new double[4];
		
		private int goodNtpUpdateCount = 0;
#endregion
		
		static TimeManager()
		{
			Instance = new TimeManager();
		}

		private TimeManager()
		{
			Instance = this;

			references = new Dictionary<string, ReferenceTimestamp>();
			
			// Seeds the fallback reference by pairing the current wall time with the current
			// monotonic reading. Conversions work before any NTP or server reply has arrived.
			SetActualTimestamp( Timestamp.NewCurrentWallClockTimestamp(), GetElapsedRealtime(), SourceWallClock );
		}
		
		public static TimeManager Instance
		{
			get;
			private set;
		}

		/// <summary>
		/// Takes effect only while no query chain is running. A second call during a running chain
		/// does nothing.
		/// </summary>
		public void StartNTPTimeUpdates()
		{
			lock( managerlockObject )
			{
				stopNTPClock = false;
				
				if( !ntpClockRunning )
				{
					ntpClockRunning = true;
					
					if( ntpClock == null )
					{
						   ntpClock = new SNTPClient(
							   new string[] {
								   "time1.clock.example",
								   "time2.clock.example",
								   "time3.clock.example",
								   "time4.clock.example"
							   }
						   );
												   
						   ntpClock.QueryServerCompleted += new EventHandler< GalsaVio.Components.SNTP.QueryServerCompletedEventArgs >( NtpTimeUpdated );
					}
					
					ntpClock.QueryServerAsync();
				}
			}
		}
		
		public void StopNTPTimeUpdates()
		{
			lock( managerlockObject )
			{
				// Only raises the flag. The pending callback or scheduled query sees it, clears
				// ntpClockRunning and ends the chain.
				stopNTPClock = true;
			}
		}

		private void NtpTimeUpdated( object sender, GalsaVio.Components.SNTP.QueryServerCompletedEventArgs e )
		{
			lock( managerlockObject )
			{
				if( stopNTPClock )
				{
					ntpClockRunning = false;
					return;
				}
				
				bool goodRoundTrip = false;
				if( e.Succeeded )
				{
					// GalsaVio Lib has a bug that clamps the number of milliseconds of the timestamp to 998
					// So do the right conversion via truncation with long
					
					Timestamp receivedTimestamp = new Timestamp( CurrentTimeMillis() + ( (long)( e.Data.LocalClockOffset * 1000 ) ), Timestamp.TimestampType.ServerTime );
					// The offset is in seconds. For example, 1.2345 becomes 1234 ms through the
					// long cast, and that is added to the current wall time.
					SetActualTimestamp( receivedTimestamp, GetElapsedRealtime(), SourceNTP );
					
					// Four-slot ring buffer of recent offsets. On failure, the reset below makes
					// all four slots get rewritten before the spread is checked again.
					recentNtpOffsets[ntpOffsetIndex] = e.Data.LocalClockOffset;
					ntpOffsetIndex = ( ntpOffsetIndex + 1 ) % recentNtpOffsets.Length;
					
					// goodNtpUpdateCount stops at 4, so the spread check runs from the fifth
					// consecutive success onward.
					if( goodNtpUpdateCount >= recentNtpOffsets.Length )
					{
						float min = float.MaxValue;
						float max = float.MinValue;
						
						foreach( double offset in recentNtpOffsets )
						{
							float f = (float)offset;
							min = Mathf.Min( min, f );
							max = Mathf.Max( max, f );
						}
						
						// For example, offsets 0.10, 0.15, 0.05 and 0.22 s give a spread of 0.17,
						// which counts as good.
						goodRoundTrip = ( max - min ) <= 0.2f; // If all we got was 0.2 difference, then we're good
					}
					else
						goodNtpUpdateCount++;
				}
				else
				{
					// Reset all of the NTP statistics
					ntpOffsetIndex = 0;
					goodNtpUpdateCount = 0;
				}
				   
				// Calculate the first stage value
				int failureIndex = 0;
				// Better replies give longer waits. For example, a Secondary stratum with a good
				// round trip gives 3, and one prior failure makes it 4, which selects 12*60. A
				// null Data starts at 0.
				if( e.Data != null )
				{
					if( e.Data.Stratum == GalsaVio.Components.SNTP.Stratum.Primary )
						failureIndex = goodRoundTrip ? 4 : 3;
					else if( e.Data.Stratum == GalsaVio.Components.SNTP.Stratum.Secondary )
						failureIndex = goodRoundTrip ? 3 : 2;
					else
						failureIndex = goodRoundTrip ? 2 : 0;
				}
				// Apply the FailureCount
				failureIndex = failureIndex + e.FailureCount;
				
				// If the failureIndex is too high, move the host to the disabled list
				if( failureIndex >= NtpUpdateIntervals.Length )
				{
					// Past the end of the table, the host is skipped and the backoff restarts at
					// the shortest interval.
					e.SkipServer = true;
					failureIndex = 0;
				}
	                        
				// ScheduleLater runs on another thread and takes the same lock, so it waits until
				// this handler releases it.
				ThreadingUtil.Instance.RunOnBackgroundThread( ScheduleLater, NtpUpdateIntervals[failureIndex] );
			}
		}
		
		void ScheduleLater()
		{
			lock( managerlockObject )
			{
				if( stopNTPClock )
				{
					ntpClockRunning = false;
					return;
				}
				
				ntpClock.QueryServerAsync();
			}
		}
		
		/// <summary>
		/// True once any source holds a ServerTime reference, whether from NTP or from
		/// SetReceivedTimestampFromServer.
		/// </summary>
		public bool HasServerTime()
		{
			lock( referencesLockObject )
			{
				foreach( var referenceTimestamp in references.Values )
				{
					if( referenceTimestamp.actualTimestamp.TimeType == Timestamp.TimestampType.ServerTime )
						return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Convert any timestamp from the ElapsedRealtime timebase into the normal 
		/// wall clock timebase
		/// </summary>
		/// <param name="timestamp">Timestamp to convert to real time</param>
		/// <returns>Converted timestamp if new was on the ElapsedRealtime timebasee, unconverted timestamp otherwise</returns>
		public Timestamp ConvertAnyTimestamp( Timestamp timestamp, long currentTimestamp, string source )
		{
			if( timestamp == null )
				return null;
			
			if( timestamp.TimeType == Timestamp.TimestampType.ElapsedRealtime )
			{
				// But first, a little hack. if 'currentTimestamp' is 0, it means that we're overriding the current time to 0.
				// if currentTimestamp is 0, we're converting it into the time since now property of the timestamp
				if( HasServerTime() || currentTimestamp == 0 )
					return ConvertElapsedRealtime( timestamp, source );
				
				// Without server time, this gives currentTimestamp minus the monotonic reading.
				// That is positive for moments in the past.
				return timestamp.Convert( currentTimestamp, 0, Timestamp.TimestampType.TimeSinceNow );
			}

			return timestamp;
		}
		
		/// <summary>
		/// Converts an ElapsedRealtime timestamp into whatever timebase we'd like.
		/// </summary>
		/// <param name="timestamp">Timestamp to converttimestampTypeWanted</param>
		/// <returns>The converted timestamp</returns>
		public Timestamp ConvertElapsedRealtime( Timestamp timestamp, string source )
		{
			if( timestamp == null )
				return null;
			
			ReferenceTimestamp reference;
			lock( referencesLockObject )
			{
				if( source == null || !references.ContainsKey( source ) )
					source = SourceWallClock;
			
				reference = references.Get( source );
			}
			
			// Example: a reference monotonic value of 5000 paired with an actual time of
			// 1,700,000,000,000. A timestamp at 8000 then converts to 1,700,000,003,000, in the
			// reference's time type.
			return timestamp.Convert( reference.referenceTimestamp, reference.actualTimestamp.TimestampMillis, reference.actualTimestamp.TimeType );
		}

		public static long CurrentTimeMillis ()
		{
			var gmtEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ); //gmtEpoch is the GMT time of the epoch (0 in unix time)

			// The cast truncates fractional milliseconds.
			return (long)(DateTime.UtcNow - gmtEpoch).TotalMilliseconds;
		}
		
		// This will convert the current real time into the timestamp
		public long CurrentTimeMillis( string source )
		{
			Timestamp timestamp = new Timestamp( GetElapsedRealtime(), Timestamp.TimestampType.ElapsedRealtime );
			return ConvertElapsedRealtime( timestamp, source ).TimestampMillis;
		}
		
		public void SetActualTimestamp( Timestamp actualTimestamp, long referenceTimestamp, string source )
		{
			ReferenceTimestamp reference = new ReferenceTimestamp( actualTimestamp, referenceTimestamp );
			lock( referencesLockObject )
			{
				// Replaces any earlier reference for the same source. The notification is posted
				// after the lock is released.
				references[source] = reference;
			}
			
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread( TimestampChangedNotification, this, new Dictionary<string, object>() { { TimestampSourceKey, source } } );
		}
		
		public void RemoveTimestamp( string source )
		{
			lock( referencesLockObject )
			{
				references.Remove( source );
			}
		}
		
		public List<string> GetAllTimeSources()
		{
			List<string> retval;
			
			lock( referencesLockObject )
			{
				retval = new List<string>( references.Keys );
			}
			
			return retval;
		}
		
		public string AnySourceForTimestampType( Timestamp.TimestampType type )
		{
			string retval = null;
			
			lock( referencesLockObject )
			{
				// Returns the last match in enumeration order, except that "analytics" wins once
				// it is reached. Returns null if nothing matches.
				foreach( var key in references.Keys )
				{
					ReferenceTimestamp reference = references[key];
					if( reference.actualTimestamp.TimeType == type )
					{
						retval = key;
						
						// Analytics, when present, is whatever source we want to sync our time 
						// with
						if( retval.Equals( "analytics" ) )
							break;
					}
				}
			}
			
			return retval;
		}
		
		/// <summary>
		/// Call when a server has responded to our request to get the time to 
		/// set all the timestamp info correctly.
		/// </summary>
		/// <param name="timeFromServer">Time from server in millis.</param>
		/// <param name="responseTimeFromClient">Response time from client in millis.</param>
		public void SetReceivedTimestampFromServer( long timeFromServer, long responseTimeFromClient, string source )
		{
			// responseTimeFromClient becomes the monotonic reference, so it must be a
			// GetElapsedRealtime reading taken when the response arrived.
			SetActualTimestamp( new Timestamp( timeFromServer, Timestamp.TimestampType.ServerTime ), responseTimeFromClient, source );
		}
		
		public static long GetElapsedRealtime()
		{
			return CSGetMonotonicTime();
		}

		public static void UnitTestResetInstance()
		{
			// The new instance starts with only the wall-clock reference and no NTP state.
			Instance = new TimeManager();
		}
	}
}
