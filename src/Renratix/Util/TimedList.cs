/*
 * A time-ordered ring buffer of objects, each stamped with a positive float time. Add accepts only
 * times at or after the newest entry. It grows the arrays up to MaxCapacity while the oldest entry
 * is still inside MaxDuration, and otherwise overwrites the oldest slot. Iterate walks from newest
 * to oldest inside a time window and underlies the oldest-element and Contains queries.
 * UpdateOrAdd moves an existing object to the newest position. A time of zero or less marks an
 * unused slot throughout.
 */
using UnityEngine;

using System;

namespace Renratix.Util
{
	public class TimedList<T>
	{
		private float[] Times;
		private T[] Objects;
		/// <summary>
		/// The slot the next Add writes; the newest entry sits in the slot before it, wrapping.
		/// </summary>
		private int NextIndex;
		private int MaxCapacity;
		private float MaxDuration;
		
		public TimedList(int capacity, int maxCapacity = -1, float maxDuration = float.PositiveInfinity)
		{
			if(capacity < 1)
				throw new ArgumentException("Must have positive capacity", "capacity");
			Times = new float[capacity];
			Objects = new T[capacity];
			// Never below the initial capacity, so the default of -1 means the list never grows.
			MaxCapacity = Math.Max(capacity, maxCapacity);
			MaxDuration = maxDuration;
		}
		
		public int Count{get;private set;}
		
		
		private int GetPreviousIndex(int index)
		{
			// Index 0 wraps to Count - 1, and an empty list yields 0: with Count 5, index 0 gives
			// 4 and index 3 gives 2.
			return ((index != 0) ? index : (Count == 0) ? 1 : Count) - 1;
		}
		
		/// <summary>
		/// Adds the entry.
		/// </summary>
		/// <returns>
		/// True if the entry was added, false if it was rejected
		/// </returns>
		/// <param name='obj'>
		/// Object.
		/// </param>
		/// <param name='time'>
		/// Time.
		/// </param>
		public bool Add(T obj, float time)
		{
			// Zero and negative times are refused because a zero time marks an empty slot.
			if(time <= 0)
				return false;
			// On an empty list the newest slot reads 0, so any positive time passes this check.
			if(time < Times[GetPreviousIndex(NextIndex)])
				return false;
			
			var haveRoomToGrow = MaxCapacity > Times.Length;
			var isFull = NextIndex == Times.Length;
			
			if(haveRoomToGrow)
			{
				if(isFull)
				{
					// Growth by half plus one, capped at MaxCapacity: length 4 becomes 7. Entries
					// are still in order here, so NextIndex simply continues into the new space.
					var nextSize = Math.Min(MaxCapacity, Times.Length * 3 / 2 + 1);
					Array.Resize(ref Times, nextSize);
					Array.Resize(ref Objects, nextSize);
				}
				else
				{
					var oldestTime = Times[NextIndex == Times.Length ? 0 : NextIndex];
					// An unused slot reads 0, so a list that has not filled once never grows here;
					// it grows only if the oldest live entry is still younger than MaxDuration.
					var oldestTimeIsWithinLimit = oldestTime > 0 && time - oldestTime < MaxDuration;
					if(oldestTimeIsWithinLimit)
					{
						var nextSize = Math.Min(MaxCapacity, Times.Length * 3 / 2 + 1);
						var newTimes = new float[nextSize];
						var newObjects = new T[nextSize];
						
						// The ring is unrolled so the oldest entry lands at 0. With length 4 and
						// NextIndex 1, slots 1..3 go to 0..2, slot 0 goes to 3, and NextIndex
						// becomes 4 in a 7-slot array.
						int copiedFromCount = Times.Length -  NextIndex;
						
						Array.Copy(Times, NextIndex, newTimes, 0, copiedFromCount);
						Array.Copy(Times, 0, newTimes, copiedFromCount, NextIndex);
						
						Array.Copy(Objects, NextIndex, newObjects, 0, copiedFromCount);
						Array.Copy(Objects, 0, newObjects, copiedFromCount, NextIndex);
						
						NextIndex = Times.Length;
						Times = newTimes;
						Objects = newObjects;
					}
				}
			}
			else if(isFull)
			{
				// At full size, writing wraps to slot 0, which overwrites the oldest entry.
				NextIndex = 0;
			}

			Times[NextIndex] = time;
			Objects[NextIndex] = obj;
			NextIndex++;
			// Count stops at the array length once the ring wraps.
			if(Count < Times.Length)
			{
				Count++;
			}
			
			return true;
		}
		
		/// <summary>
		/// Visits at most Count entries from newest to oldest. It stops at an empty slot, at a time
		/// before the window start, or when the iterator returns false. start receives the newest
		/// index first.
		/// </summary>
		private void Iterate(float maximumAllowedTimePassedSinceReferenceTime, float referenceTime, Action<int> start, Func<int, bool>iterator)
		{
			var prevIndex = GetPreviousIndex(NextIndex);
			if(Count == 0 || Times[prevIndex] <= 0)
				return;
			
			int count = 0;
			
			if(referenceTime <= 0)
				referenceTime = Times[prevIndex];
			// A non-positive reference time means the newest time is used. With a newest time of
			// 10 and a window of 3, the earliest time is 7, so entries at 10, 8 and 6 visit only
			// 10 and 8.
			var earliestAcceptableTime = Math.Max(0, referenceTime - maximumAllowedTimePassedSinceReferenceTime);
			
			if(start != null)
				start(prevIndex);
			
			do
			{
				if(Times[prevIndex] < earliestAcceptableTime || Times[prevIndex] <= 0)
					break;
				if(!iterator(prevIndex))
					return;
				prevIndex = GetPreviousIndex(prevIndex);
			}while(++count < Count);
		}
		
		public T GetOldestElement(out float time, float maximumAllowedTimePassedSinceReferenceTime = float.PositiveInfinity, float referenceTime = -1)
		{
			// Returns default(T) with time 0 on an empty list; otherwise it returns the last index
			// Iterate reached.
			time = 0;
			int oldestIndex = -1;
			Iterate(maximumAllowedTimePassedSinceReferenceTime, referenceTime,
			        index => {oldestIndex = index;},
			        index => {oldestIndex = index; return true;});
			if(oldestIndex == -1)
				return default(T);
			
			time = Times[oldestIndex];
			return Objects[oldestIndex];
		}

		public T GetOldestElement(float maximumAllowedTimePassedSinceMostRecentEntry = float.PositiveInfinity, float referenceTime = -1)
		{
			float time;
			return GetOldestElement(out time, maximumAllowedTimePassedSinceMostRecentEntry, referenceTime);
		}
		
		public T GetMostRecentElement()
		{
			// Has no emptiness check, so an empty list returns whatever slot 0 holds.
			return Objects[GetPreviousIndex(NextIndex)];
		}
		
		public bool Contains(T elem, float maximumAllowedTimePassedSinceReferenceTime = float.PositiveInfinity, float referenceTime = -1)
		{
			var found = false;
			Iterate(maximumAllowedTimePassedSinceReferenceTime, referenceTime, null,
			        index => {
				if(ObjectUtil.IsEqual(Objects[index], elem))
				{
					found = true;
					return false;
				}
				return true;
			});
			return found;
		}
		
		public bool UpdateOrAdd(T obj, float time, float maximumAllowedTimePassedSinceReferenceTime = float.PositiveInfinity)
		{
			var mostRecentIndex = GetPreviousIndex(NextIndex);
			
			if(time <= 0)
				return false;
			if(time < Times[mostRecentIndex])
				return false;
			
			// Array.IndexOf uses default equality, and matches in slots with no time are skipped.
			var index = Array.IndexOf(Objects, obj);
			while(index >= 0 && Times[index] <= 0)
				index = Array.IndexOf(Objects, obj, index + 1);
			if(index < 0)
			{
				// A missing object is appended, and false is returned whether or not Add accepted
				// it.
				Add(obj, time);
				return false;
			}
			else
			{
				// True only if the old time lies inside the window before the new time: an old
				// time of 5, a new time of 9 and a window of 3 gives 5 > 6, so false.
				var alreadyExists = Times[index] > time - maximumAllowedTimePassedSinceReferenceTime;
				
				// Have to shift now to move "obj" to be the newest object
				int length, dest, src;;
				// The match lies before the newest slot: for newest 3 and match 1, slots 2..3
				// shift down to 1..2 and the object goes into slot 3.
				if(index < mostRecentIndex)
				{
					length = (mostRecentIndex - index);
					dest = index;
					src = index+1;
				}
				else if(index > mostRecentIndex)
				{
					length = (index - mostRecentIndex);
					dest = mostRecentIndex+1;
					src = mostRecentIndex;
					mostRecentIndex++; 
					NextIndex++;
				}
				else
				{
					// index == mostRecentIndex
					Times[mostRecentIndex] = time; // we can just update the time though, no need to change the array
					return alreadyExists;
				}
				Array.Copy(Objects, src, Objects, dest, length);
				Array.Copy(Times,   src, Times,   dest, length);
				
				Objects[mostRecentIndex] = obj;
				Times  [mostRecentIndex] = time;
				return alreadyExists;
			}
		}
		
		public bool Empty { get{return Count == 0;}}

		public void Clear()
		{
			// Object slots are not cleared, so GetMostRecentElement can still return stale objects
			// afterwards.
			Array.Clear(Times, 0, Times.Length);
			// Zeroed times make every slot read as empty for Add and Iterate.
			NextIndex = 0;
			Count = 0;
		}
	}
}
