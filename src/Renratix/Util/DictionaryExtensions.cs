using System.Collections.Generic;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Renratix.Util {

    /// <summary>
    /// Helper methods for working with dictionaries
    /// </summary>
    public static class DictionaryExtensions {

        /// <summary>
        /// Takes a dictionary and returns the value stored under the given key, converted to <typeparamref name="R" /> if needed.
        /// If the key is missing or the value cannot be converted then <paramref name="defaultValue" /> will be returned instead
        /// </summary>
        /// <returns><see cref="object"/></returns>
        /// <param name="dict">Dictionary to start at</param>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default value.</param>
        public static R Get<R,K,V>(this IDictionary<K,V> dict, K key, R defaultValue = default(R)) where R : V {

            // A null dictionary is treated like a missing key and gives defaultValue back instead
            // of throwing.
            if (dict == null) {
                return defaultValue;
            }

            V obj;
            if (dict.TryGetValue(key, out obj)) {

				// Values already of type R are returned as stored. This also covers types
				// Convert.ChangeType cannot produce, such as dictionaries.
				if( obj is R ) {
					return (R)obj;
				}

                // ChangeType needs an IConvertible value, and a failed conversion falls through to
                // defaultValue. For example, a stored 2.7 read as int gives 3, and "abc" gives
                // defaultValue. A stored null read as a reference type comes back as null, not as
                // defaultValue.
                try {
                    return (R)Convert.ChangeType( obj, typeof( R ) );
                }
                catch( Exception e ) { }
            }

            return defaultValue;
        }

		/// <summary>
		/// The value under the key, or defaultValue. The unused last parameter keeps the
		/// three-type-argument Get preferred where both apply.
		/// </summary>
		public static V Get<K,V>(this IDictionary<K,V> dict, K key, V defaultValue = default(V), bool unused = false) {
			V value;
			if (dict == null || !dict.TryGetValue(key, out value)) {
				return defaultValue;
			}
			return value;
		}

		/// <summary>
		/// The explicit type arguments pick the three-type-argument Get, so this overload gets the
		/// conversion behavior.
		/// </summary>
		public static R Get<R>(this IDictionary<string, object> dict, string key, R defaultValue = default(R)) {
			return dict.Get<R, string, object>(key, defaultValue);
		}

		public static R GetValueType<R>(this Dictionary<string, object> dict, string key, R defaultValue = default(R)) where R : struct {
			if(dict == null) {
				return defaultValue;
			}

			object obj;
			if(dict.TryGetValue( key, out obj )) {
				if(obj is R) {
					return (R)obj;
				}
				else {
					try {
						// ChangeType cannot build enums. Strings are parsed by member name or
						// numeric text, and numbers go through ToObject. ToObject accepts values
						// with no defined member, so a stored 5 gives (R)5.
						if(typeof( R ).IsEnum) { 
							if (obj is string) {
								return (R)Enum.Parse( typeof( R ), (string)obj );
							}
							else {
								return (R)Enum.ToObject( typeof( R ), obj);
							}
						}

						return (R)Convert.ChangeType( obj, typeof( R ) );
					}
					catch(Exception e) { }
				}
			}

			return defaultValue;
		}

        public static bool TryGetValue<R,K,V>(this IDictionary<K,V> dict, K key, out R value) where R : V {

            // The out value is always assigned, so callers see default(R) on every false return.
            value = default( R );

            if( dict == null ) {
                return false;
            }

            V obj;
            if(dict.TryGetValue(key, out obj)) {
				if( obj is R ) {
					value = (R)(object)obj;
					return true;
				}

                try {
					value = (R)Convert.ChangeType( obj, typeof( R ) );
                    return true;
                }
                catch( Exception e ) {}
            }
            
            return false;
        }

        /// <summary>
        /// A missing key or null value gives valueIfNone, and text that will not parse gives
        /// valueIfInvalid. Non-string values are parsed from ToString(). RoundtripKind keeps a
        /// trailing "Z" as UTC, and parsing uses the current culture.
        /// </summary>
        public static DateTime GetDateTime(this Dictionary<string, object> dict, string key, DateTime valueIfNone, DateTime valueIfInvalid) {
			if(dict != null && dict.ContainsKey( key )) {
				var value = dict[key];
				if( value == null ) {
					return valueIfNone;
				}
				else if( value is DateTime ) {
					return (DateTime)value;
				}
				else {
					DateTime time;
					string str = value.ToString();
					if(DateTime.TryParse( str, null, DateTimeStyles.RoundtripKind, out time )) {
						return time;
					}
					else {
						Debug.Log( str + " is not a valid date" );
						return valueIfInvalid;
					}
				}
			}
			else {
				return valueIfNone;
			}
        }

        /// <summary>
        /// A null dictionary throws here. A missing key returns null, not an empty list. A stored
        /// List&lt;object&gt; is returned itself, so changing it changes the dictionary.
        /// </summary>
        public static List<object> GetList<K>(this IDictionary<K, object> dict, K key, char separator = '\0') {
            object obj;
            if (dict.TryGetValue(key, out obj)) {
                if (obj is List<object>) {
                    return (List<object>)obj;
                }
                else if(obj is string && separator != default(char) && ((string)obj).Length > 0) {
                    return new List<object>(((string)obj).Split(separator));
                }
                else if(obj is string || obj is IDictionary) {
					return new List<object>() { obj }; //Can't turn dictionaries or strings into lists
				}
                else if(obj is IEnumerable) {
                    return ((IEnumerable)obj).Cast<object>().ToList();
                }
                else {
                    return new List<object>() { obj };
                }
            }
            else {
                return null;
            }
        }

		/// <summary>
		/// With no keys this returns dict itself. A missing or non-dictionary step returns a new
		/// empty dictionary that is not attached to dict, so writes to it do not persist.
		/// </summary>
		public static Dictionary<string, object> GetChildDictionary(this Dictionary<string, object> dict, params string[] keys) {
			var curDict = dict;

			for (int i = 0; i < keys.Length; i++) {
				curDict = curDict.Get<Dictionary<string, object>, string, object>( keys[i], null );
				if (curDict == null) {
					return new Dictionary<string, object>();
				}
			}

			return curDict;
		}

		/// <summary>
		/// Missing steps are created, and a non-dictionary value at a step is overwritten. For
		/// example, keys "a","b" on {} leave {a:{b:{}}} and return the inner dictionary.
		/// </summary>
		public static Dictionary<string, object> CreateChildDictionary(this Dictionary<string, object> dict, params string[] keys) {
			var curDict = dict;

			for(int i = 0; i < keys.Length; i++) {
				var childDict = curDict.Get<Dictionary<string, object>, string, object>( keys[i], null );
				if (childDict == null) {
					curDict[keys[i]] = (childDict = new Dictionary<string, object>());
				}

				curDict = childDict;
			}

			return curDict;
		}

        /// <summary>
        /// Merges all specified dictionaries into a new dictionary.
        /// </summary>
        /// <returns>A new dictionary with all the keys from your dictionaries.</returns>
        /// <param name="me">First dictionary.</param>
        /// <param name="others">All other dictionaries to merge, in order.</param>
        /// <typeparam name="T">The type of dictionary you want to create</typeparam>
        /// <typeparam name="K">Dictionary key type</typeparam>
        /// <typeparam name="V">Dictionary value type</typeparam>
        public static T MergeDictionary<T, K, V>(this T me, params IDictionary<K,V>[] others) 
                    where T : IDictionary<K, V>, new() {
            // me is left unchanged. On duplicate keys the later dictionary wins, so { x:1 } merged
            // with { x:2 } gives { x:2 }.
            T result = new T();

            List<IDictionary<K,V>> dicts = new List<IDictionary<K, V>>();
            dicts.Add(me);
            foreach(var dict in dicts.Concat(others)) {
                foreach(var item in dict) {
                    result[item.Key] = item.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Produces a hashcode for the contents of a dictionary (handles null values)
        /// </summary>
        public static long DeepHashCode<K, V>(this Dictionary<K, V> dict) {

            // XOR does not depend on order, so equal contents give equal hashes whatever the
            // insertion order. This holds only if the values' GetHashCode agrees with their
            // equality.
            long curHash = 0;

            foreach (var key in dict.Keys) {
                // A null value contributes a fixed constant in place of a hash.
                curHash ^= key.GetHashCode() ^ (dict[key] != null ? dict[key].GetHashCode() : 13);
            }

            return curHash;
        }
        
        public static bool DictionaryEquals<K, V>(this Dictionary<K, V> dict, Dictionary<K, V> otherDict, IEqualityComparer<V> comparer = null) {
            if(otherDict == null) {
                return false;
            }

            // With equal counts, finding every key of dict in otherDict means both hold the same
            // key set.
            if(dict.Count != otherDict.Count) {
                return false;
            }

            foreach(var item in dict) {
                V val;
                if(!otherDict.TryGetValue(item.Key, out val)) {
                    return false;
                }

                if(comparer != null) {
                    if(!comparer.Equals(item.Value, val)) {
                        return false;
                    }
                }
                else if(!EqualityComparer<V>.Default.Equals(item.Value, val)) {
                    return false;
                }
            }

            return true;
        }
    }
}
