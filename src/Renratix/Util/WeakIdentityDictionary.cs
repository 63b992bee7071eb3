using System.Runtime.CompilerServices;
using System;
using System.Text;

namespace Renratix.Util
{
	/// <summary>
	/// Hash map keyed by reference identity, holding keys weakly; entries whose key was collected
	/// are dropped on later access. Buckets are doubly linked lists and their count stays a power
	/// of two.
	/// </summary>
	public class WeakIdentityDictionary<TKey, TValue>
		where TKey : class
			where TValue : class
		{
		
			private const int INITIAL_BUCKET_COUNT = 16;
			private WeakEntry[] buckets;
			private int modCount;
			private int size;
			private int maxThreshold;
			private int minThreshold;
			
			public WeakIdentityDictionary()
			{
				Clear();
				modCount = 0;
			}
			
			private void calculateThreshold()
			{
				// With 16 buckets, the table grows above 12 entries and shrinks below 4.
				this.maxThreshold = this.buckets.Length * 3 / 4;
				this.minThreshold = this.buckets.Length / 4;
			}
			
			/// <summary>
			/// Ratio indicating how distributed the conditions are.
			/// </summary>
			protected float hashQuality()
			{
				if(this.size == 0) return 1.0f;
				
				int useBucketNum = 0;
				for(int i = 0; i < this.buckets.Length; i++)
				{
					if(this.buckets[i] != null) useBucketNum++;
				}
				return (float)useBucketNum / (float)this.size;
			}
			
			/// <summary>
			/// Use bucket ratio.
			/// </summary>
			protected float fillRate()
			{
				int useBucket = 0;
				for(int i = 0 ; i < this.buckets.Length ; i++){
					if(this.buckets[i] != null){
						useBucket++;
					}
				}
				return ((float)useBucket / (float)this.buckets.Length);
			}
			
			/// <summary>
			/// Maximum bucket size.
			/// </summary>
			protected int maxBucketSize()
			{
				int maxBucketSize = 0;
				foreach(var e in this.buckets)
				{
					int count = 0;
					for(var we = e; we != null; we = we.next)
					{
						count++;
					}
					if(count > maxBucketSize) maxBucketSize = count;
				}
				return maxBucketSize;
			}
			
			/// <summary>
			/// Number of entries in the specified bucket.
			/// </summary>
			/// <param name='bucket'>
			/// Bucket index.
			/// </param>
			protected int sizeOfBucket(int bucket)
			{
				int count = 0;
				for(var we = this.buckets[bucket]; we != null; we = we.next)
				{
					count++;
				}
				return count;
			}
			
			/// <summary>
			/// Robucket capacity.
			/// </summary>
			/// <param name='newCapacity'>
			/// New capacity.
			/// </param>
			private void setCapacity(int newCapacity)
			{
				var oldBuckets = this.buckets;
				// Size is counted again during rehash, and entries whose keys are gone are
				// dropped.
				this.size = 0;
				
				if(!MathUtilities.IsPowerOfTwo(newCapacity))
				{
					throw new ArgumentException();
				}
				this.buckets = new WeakEntry[newCapacity];
				
				foreach(var entry in oldBuckets)
				{
					for(var we = entry ; we != null ; )
					{
						var key = we.Target;
						var next = we.next;
						if(key != null)
						{
							this.size++;
							// Each live entry is relinked into the new bucket array.
							we.setBucketIndex(this.indexForHash(key));
						}
						else
						{
							we.bucketIndex = -1;
						}
						we = next;
					}
				}
				
				this.calculateThreshold();
			}
			
			private void grow()
			{
				this.setCapacity(this.buckets.Length * 2);
			}
			
			private void shrink()
			{
				// Keeps at least 16 buckets.
				if(this.buckets.Length < 32) return;
				this.setCapacity(this.buckets.Length / 2);
			}
			
			/// <summary>
			/// Hash the specified key.
			/// </summary>
			/// <param name='key'>
			/// Key.
			/// </param>
			protected int hash(object key)
			{
				// Uses the identity hash, so overridden Equals and GetHashCode on keys are
				// ignored.
				int hash = RuntimeHelpers.GetHashCode(key);
				// The low 6 bits are dropped, then spread with a multiplicative constant.
				hash = (hash >> 6) * -1640531527; // Perturbate with Knuth's magic number
				return hash;
			}
			
			/// <summary>
			/// Calculate the index from hash value.
			/// </summary>
			/// <param name='hash'>
			/// Hash.
			/// </param>
			/// <param name='length'>
			/// Length.
			/// </param>
			protected int indexForHash(int hash, int length)
			{
				// Masking only works because the bucket count is a power of two.
				return hash & (length - 1);// buckets.Length == 2^n
			}
			
			/// <summary>
			/// Calculate the index from key object.
			/// </summary>
			/// <param name='key'>
			/// Key.
			/// </param>
			private int indexForHash(object key)
			{
				return this.indexForHash(this.hash(key), this.buckets.Length);
			}
			
			/// <summary>
			/// Find the specified key.
			/// </summary>
			/// <param name='index'>
			/// Index.
			/// </param>
			/// <param name='key'>
			/// Key.
			/// </param>
			private WeakEntry findForKey(int index, object key)
			{
				for(var e = this.buckets[index];e != null;e = e.next)
				{
					// Compares references, matching the identity hash.
					if(e.Target as TKey == key) return e;
					// It is because target has disappeared already and e.WeakEntry::remove() cannot be called when remove this.
					if(e.Target as TKey == null) e.remove();
				}
				return null;
			}
			
			/// <summary>
			/// Gets or sets the <see cref="WeakIdentityDictionary{K,V}"/> with the specified key.
			/// </summary>
			/// <param name='key'>
			/// Key.
			/// </param>
			public TValue this[TKey key]{
				get{
					if(key == null) return null;
					this.clean();
					int index = this.indexForHash(key);
					var entry = this.findForKey(index, key);
					return (entry == null) ? null : entry.value;
				}
				set{
					if(key == null) throw new ArgumentNullException();
					this.clean();
					int index = this.indexForHash(key);
					var entry = this.findForKey(index, key);
					if(entry != null){
						entry.value = value;
					}else{
						// The constructor links itself into the bucket and increments size.
						new WeakEntry(key, value, index, this); // this WeakEntry set this.buckets[index].
					}
					if(this.size > this.maxThreshold) this.grow();
				}
			}
			
			/// <summary>
			/// Containses the key.
			/// </summary>
			/// <returns>
			/// The key.
			/// </returns>
			/// <param name='key'>
			/// Key.
			/// </param>
			public bool ContainsKey(TKey key)
			{
				bool status;
				if(key == null){
					status = false;
				}else{
					this.clean();
					int index = this.indexForHash(key);
					status = (this.findForKey(index, key) != null);
				}
				return status;
			}
			
			/// <summary>
			/// Remove the specified key.
			/// </summary>
			/// <returns></returns>
			/// <param name='key'>
			/// Key.
			/// </param>
			public bool Remove(TKey key)
			{
				if(key == null) return false;
				this.clean();
				int index = this.indexForHash(key);
				TValue ret = null;
				if(this.buckets[index] != null){
					var entry = this.findForKey(index, key);
					if(entry != null){
						// Returns false when the stored value was null, even though the entry was
						// removed.
						entry.remove();
						ret = entry.value;
					}
				}
				return ret != null;
			}
			
			/// <summary>
			/// Gets the count.
			/// </summary>
			/// <value>
			/// The count.
			/// </value>
			public int Count{
				get{return this.size;}
			}
			
			/// <summary>
			/// Clear this instance.
			/// </summary>
			public void Clear()
			{
				// Old entries are dropped and size is reset.
				this.buckets = new WeakEntry[INITIAL_BUCKET_COUNT];
				this.size = 0;
				this.calculateThreshold();
				this.modCount++;
			}
			
			private void clean()
			{
				foreach(var entry in this.buckets)
				{
					for(var e = entry ; e != null ; e = e.next)
					{
						// Entries whose key was collected are unlinked before each lookup.
						if(!e.IsAlive) e.remove();
					}
				}
				if(this.size < this.minThreshold) this.shrink();
				this.modCount++;
			}
			
			/// <summary>
			/// Return an instance of the string.
			/// </summary>
			public override string ToString()
			{
				var uniteStr = new StringBuilder();
				uniteStr.Append("{");
				foreach(var entry in this.buckets)
				{
					for(var e = entry ; e != null ; e = e.next)
					{
						if(e.ToString(uniteStr))
						{
							uniteStr.Append(", ");
						}else{
							e.remove();
						}
					}
				}
				// Drops the trailing ", " once any entry was appended.
				if(uniteStr.Length > 1)
					uniteStr.Remove(uniteStr.Length - 2, 2);
				uniteStr.Append("}");
				return uniteStr.ToString();
			}

			/// <summary>
			/// Entry
			/// </summary>
			private class WeakEntry : WeakReference
			{
				public int bucketIndex;
				public TValue value;
				public WeakEntry prev, next;
				
				WeakIdentityDictionary<TKey, TValue> parent;
				
				/// <summary>
				/// Entry the specified key, value, bucketIndex and parent.
				/// </summary>
				/// <param name='key'>
				/// Key.
				/// </param>
				/// <param name='value'>
				/// Value.
				/// </param>
				/// <param name='bucketIndex'>
				/// Bucket index.
				/// </param>
				/// <param name='parent'>
				/// Parent.
				/// </param>
				public WeakEntry(TKey key, TValue value, int bucketIndex, WeakIdentityDictionary<TKey, TValue> parent) : base(key)
				{
					this.parent = parent;
					this.parent.size++;
					this.value = value;
					this.setBucketIndex(bucketIndex);
				}
				
				/// <summary>
				/// Sets the index of the bucket.
				/// </summary>
				/// <param name='index'>
				/// Index.
				/// </param>
				public void setBucketIndex(int index)
				{
					this.bucketIndex = index;
					// Pushes this entry onto the front of the bucket's list.
					if(this.parent.buckets[this.bucketIndex] != null){
						this.parent.buckets[this.bucketIndex].prev = this;
					}
					this.next = this.parent.buckets[this.bucketIndex];
					this.parent.buckets[this.bucketIndex] = this;
					this.prev = null;
				}
				
				/// <summary>
				/// Converts the entry to the string.
				/// </summary>
				/// <returns>
				/// The <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
				/// </returns>
				public override string ToString()
				{
					string ret;
					var key = this.Target;
					if(key == null){
						ret = "(gone)";
					}else{
						ret = key + "=" + this.value;
					}
					return ret;
				}
				
				/// <summary>
				/// It appends to the StringBuilder.
				/// </summary>
				/// <returns>
				/// <c>true</c> if the key is alive; otherwise, <c>false</c>.
				/// </returns>
				/// <param name='sb'>
				/// StrinBuilder.
				/// </param>
				public bool ToString(StringBuilder sb)
				{
					var key = this.Target;
					if(key != null){
						sb.Append(key);
						sb.Append("=");
						sb.Append(this.value);
					}
					return (key != null);
				}
				
				/// <summary>
				/// Remove the specified entry.
				/// </summary>
				public bool remove()
				{
					// A bucket index of -1 marks an entry as already unlinked, so removing it
					// again does nothing.
					if(bucketIndex == -1)
					{
						return false;
					}
					this.parent.size--;
					if(this.next != null){
						this.next.prev = this.prev;
					}
					
					if(this.prev != null){
						this.prev.next = this.next;
					}else{
						this.parent.buckets[this.bucketIndex] = this.next;
					}
					this.bucketIndex = -1;
					return true;
				}
			}
		}
}
