using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Renratix.Util;

namespace Renratix.Saving
{
	/// <summary>
	/// Difference describes a difference between the original and new save games.
	/// </summary>
	/// <remarks>
	/// This class is deliberately not ReflectionSerializable, although it has a very similar purpose.
	/// The save game differences reconciler loads two save games, and this class is used to record
	/// differences among members of the two save games.
	/// </remarks>
	public class Difference
	{
		/// <returns>
		/// The path in the save game data object hierarchy to the element that was different. For instance, "profile.version" inidcates
		/// that the player profile version number had a difference.
		/// </returns>
		public readonly string Path;

		/// <returns>
		/// The original value that was different (from the game)
		/// </returns>
		public readonly string OriginalValue;

		/// <returns>
		/// The new value that was different (from the backup)
		/// </returns>
		public readonly string NewValue;

		/// <summary>
		/// The values are already stringified, so a Difference holds no references into either save
		/// game.
		/// </summary>
		public Difference(string path, string originalValue, string newValue)
		{
			this.Path = path;
			this.OriginalValue = originalValue;
			this.NewValue = newValue;
		}

		public override string ToString()
		{
			return String.Format("[Difference: Path={0}; OriginalValue={1}, NewValue={2}]", Path, OriginalValue, NewValue);
		}

		#region Helpers

		/// <summary>Makes a path string from the specified prefix path and member name.</summary>
		public static string AppendPath(string prefix, string name) {
			// A null or empty prefix marks the root, so no leading dot is produced. For example,
			// ("", "profile") gives "profile" and ("profile", "version") gives "profile.version".
			if (string.IsNullOrEmpty(prefix)) {
				return name;
			} else {
				return prefix + "." + name;
			}
		}

		/// <summary>Examines the specified pair of values and adds a difference to the differences list if they are different.</summary>
		public static void AddNewIfDifferent<T>(List<Difference> differences, string prefix, string name, T originalValue, T newValue, Func<T, string> toString = null) {
			// When both values are null nothing is recorded. When only the new value is null,
			// Equals returns false and a difference is still recorded.
			if (originalValue == null && newValue == null) {
				return;
			}

			// Only originalValue needs a null check, because Equals is called on it and newValue
			// is only passed as an argument.
			if (originalValue == null || !originalValue.Equals(newValue)) {
				// Either one value is null (this is not equal; if both were null we returned above), or they aren't equal
				if (toString == null) {
					toString = (o) => StringUtil.SafeToString(o);
				}
				differences.Add(new Difference(AppendPath(prefix, name), toString(originalValue), toString(newValue)));
			}
		}

		/// <summary>
		/// Adds differences to the differences list if the provided enumerable values are different.
		/// </summary>
		/// <param name="differences">The list to which differences should be added.</param> 
		/// <param name="listPrefix">The prefix to give to the paths in the differences objects. Should probably
		/// match the path of the members that you are passing.</param>
		/// <param name="toString">A function to generate a string for an element in the enumerable.</param>
		/// <param name="elementDifferenceAdder">A method that will be called to generate a difference for the
		/// elements of the enumerable that aren't themselves enumerable. Null causes AddNewIfDifferent() to be called.</param>
		public static void CollectEnumerableDifferences<T>(List<Difference> differences, string listPrefix, IEnumerable<T> originalValue, IEnumerable<T> newValue,
		                                                   Func<T, string> toString = null, DifferenceAdder<T> elementDifferenceAdder = null) {
			// We need to rewrap the lambdas as the non-generic type in order to call the non-generic version
			Func<object, string> objectToString = null;
			if (toString != null) {
				// The non-generic path yields null for missing elements. These are mapped to
				// default(T) so typed callbacks never receive null for value types. For example, a
				// missing int element is shown as 0.
				objectToString = (object o) => toString(o == null ? default(T) : (T)o);
			}

			DifferenceAdder<object> objectDifferenceAdder = null;
			if (elementDifferenceAdder != null) {
				objectDifferenceAdder = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
					elementDifferenceAdder(ldifferences, lprefix, lname, loriginalValue == null ? default(T) : (T)loriginalValue, lnewValue == null ? default(T) : (T)lnewValue);
			}

			// The typed overload only adapts the callbacks. All comparison is done in the
			// non-generic overload.
			CollectEnumerableDifferences(differences, listPrefix, (IEnumerable) originalValue, (IEnumerable) newValue, objectToString, objectDifferenceAdder);
        }

		/// <summary>
		/// Adds differences to the differences list if the provided enumerable values are different.
		/// </summary>
		/// <param name="differences">The list to which differences should be added.</param> 
		/// <param name="listPrefix">The prefix to give to the paths in the differences objects. Should probably
		/// match the path of the members that you are passing.</param>
		/// <param name="toString">A function to generate a string for an element in the enumerable.</param>
		/// <param name="elementDifferenceAdder">A method that will be called to generate a difference for the
		/// elements of the enumerable that aren't themselves enumerable. Null causes AddNewIfDifferent() to be called.</param>
		public static void CollectEnumerableDifferences(List<Difference> differences, string listPrefix, IEnumerable originalValue, IEnumerable newValue,
		                                                   Func<object, string> toString = null, DifferenceAdder<object> elementDifferenceAdder = null) {
			if (toString == null) {
				toString = StringUtil.SafeToString;
			}

			if (elementDifferenceAdder == null) {
				// The default element comparer uses the same string conversion as the whole-list
				// report, so paths and values are formatted the same way.
				elementDifferenceAdder = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
					Difference.AddNewIfDifferent(ldifferences, lprefix, lname, loriginalValue, lnewValue, toString);
			}

            // If exactly one side is null, a single difference is recorded for the whole
            // collection and elements are not compared.
            if ((newValue == null) != (originalValue == null)) {
				// One is null but the other is not

				// Convert the enumerables to strings for reporting
				differences.Add(new Difference(listPrefix, EnumerableToString(originalValue, toString), EnumerableToString(newValue, toString)));
				return;
			} else if (originalValue == null) {
				// They are both null
				return;
			}

			// If we got here, they aren't null, which means they implement IEnumerable,
			// which provides an IEnumerator.
			IEnumerator oie = originalValue.GetEnumerator();
			IEnumerator nie = newValue.GetEnumerator();

			bool oresult, nresult;
			oresult = nresult = true;
			// Iteration continues until both sequences run out. MoveNext is not called again on a
			// sequence that has already ended. Each element is named by its index, giving paths
			// such as "items.0".
			for (int i = 0; oresult || nresult; ++i) {
				oresult = oresult && oie.MoveNext();
				nresult = nresult && nie.MoveNext();

				// Create a string for this element of the enumerable
				string name = i.ToString();
				if (oresult && nresult) {
					elementDifferenceAdder(differences, listPrefix, name, oie.Current, nie.Current);
				} else if (oresult) {
					// One enumerable had a value but the other didn't, report a difference (with null for
					// the second one's value)
					elementDifferenceAdder(differences, listPrefix, name, oie.Current, null);
				} else if (nresult) {
					// One enumerable had a value but the other didn't, report a difference (with null for
					// the first one's value)
					elementDifferenceAdder(differences, listPrefix, name, null, nie.Current);
				}
            }
        }

		private static string EnumerableToString(IEnumerable enumerable, Func<object, string> toString) {
			if (enumerable == null) {
				return "null";
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			foreach (object o in enumerable) {
				sb.Append(toString(o));
				sb.Append(", ");
			}

			// Remove final ", "
			if (sb.Length > 1) {
				// This trims the separator after the last element. An empty collection keeps just
				// "{", so the result is "{}".
				sb.Length -= 2; // Remove the last two characters (should be ", " from the last iteration)
			}
			sb.Append("}");
			return sb.ToString();
		}

		/// <summary>
		/// Adds differences to the differences list if the provided dictionary values are different.
		/// </summary>
		/// <param name="differences">The list to which differences should be added.</param> 
		/// <param name="dictionaryPrefix">The prefix to give to the paths in the differences objects. Should probably
		/// match the path of the members that you are passing.</param>
		/// <param name="originalValue">The dictionary from the original (game) save game.</param>
		/// <param name="newValue">The dictionary from the backup save game.</param>
		/// <param name="keyToString">A function to generate a string for a key in the dictionary.</param>
		/// <param name="valueToString">A function to generate a string for a value in the dictionary.
		/// For values that are themselves dictionaries, use <see cref="CollectDictionaryDifferences(List{Difference},string,System.Collections.IDictionary,System.Collections.IDictionary,System.Func{object,string},System.Func{object,string},Difference.DifferenceAdder{object})"/> instead.</param>
		/// <param name="valueDifferenceAdder">A method that will be called to generate a difference for the
		/// elements of the dictionary that are not themselves enumerable or dictionaries. Null causes <see cref="AddNewIfDifferent{T}"/>
		/// to be called.</param>
		public static void CollectDictionaryDifferences<K,V>(List<Difference> differences, string dictionaryPrefix, 
		                                                IDictionary<K,V> originalValue, IDictionary<K,V> newValue,
		                                                Func<K, string> keyToString = null, Func<V, string> valueToString = null,
		                                                DifferenceAdder<V> valueDifferenceAdder = null) {
			// As before, need to recreate the lambdas as non-generic methods
			Func<object, string> objectKeyToString = null;
			Func<object, string> objectValueToString = null;
			DifferenceAdder<object> objectDifferenceAdder = null;

			if (keyToString != null) {
				// The same default(K) and default(V) mapping as the enumerable overload applies to
				// keys and values.
				objectKeyToString = (object o) => keyToString(o == null ? default(K) : (K)o);
			}

			if (valueToString != null) {
				objectValueToString = (object o) => valueToString(o == null ? default(V) : (V)o);
			}

			if (valueDifferenceAdder != null) {
				objectDifferenceAdder = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
					valueDifferenceAdder(ldifferences, lprefix, lname, loriginalValue == null ? default(V) : (V)loriginalValue, lnewValue == null ? default(V) : (V)lnewValue);
			}

			CollectDictionaryDifferences(differences, dictionaryPrefix, (IDictionary)originalValue, (IDictionary)newValue,
			                             objectKeyToString, objectValueToString, objectDifferenceAdder);
		}

		/// <summary>
		/// Adds differences to the differences list if the provided dictionary values are different.
		/// </summary>
		/// <param name="differences">The list to which differences should be added.</param> 
		/// <param name="dictionaryPrefix">The prefix to give to the paths in the differences objects. Should probably
		/// match the path of the members that you are passing.</param>
		/// <param name="originalValue">The dictionary from the original (game) save game.</param>
		/// <param name="newValue">The dictionary from the backup save game.</param>
		/// <param name="keyToString">A function to generate a string for a key in the dictionary.</param>
		/// <param name="valueToString">A function to generate a string for a value in the dictionary. For values that
		/// are themselves dictionaries, use <see cref="CollectDictionaryDifferences(List{Difference},string,System.Collections.IDictionary,System.Collections.IDictionary,System.Func{object,string},System.Func{object,string},Difference.DifferenceAdder{object})"/> instead.</param>
		/// <param name="valueDifferenceAdder">A method that will be called to generate a difference for the
		/// elements of the dictionary that are not themselves enumerable or dictionaries. Null causes <see cref="AddNewIfDifferent{T}"/>
		/// to be called.</param>
		public static void CollectDictionaryDifferences(List<Difference> differences, string dictionaryPrefix, 
		                                                IDictionary originalValue, IDictionary newValue,
		                                                Func<object, string> keyToString = null, Func<object, string> valueToString = null,
		                                                DifferenceAdder<object> valueDifferenceAdder = null) {
			if (keyToString == null) {
				keyToString = StringUtil.SafeToString;
			}

			if (valueToString == null) {
				valueToString = StringUtil.SafeToString;
			}

			if (valueDifferenceAdder == null) {
				valueDifferenceAdder = 
				(ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
					AddNewIfDifferent<object>(ldifferences, lprefix, lname, loriginalValue, lnewValue, valueToString);
			}

			if ((newValue == null) != (originalValue == null)) {
				// One is null but the other is not

				// Convert the enumerables to strings for reporting
				differences.Add(new Difference(dictionaryPrefix, DictionaryToString(originalValue, keyToString, valueToString), DictionaryToString(newValue, keyToString, valueToString)));
				return;
			} else if (originalValue == null) {
				// They are both null
				return;
			}

			// Every key in the new dictionary is compared. The original dictionary's indexer is
			// expected to return null for a missing key, which the non-generic IDictionary indexer
			// does for Hashtable and Dictionary.
			foreach (object key in newValue.Keys) {
				valueDifferenceAdder(differences, dictionaryPrefix, keyToString(key), originalValue[key], newValue[key]);
			}

			// Check the keys that the new value didn't have, to make sure we also report if the key was removed
			foreach (object key in originalValue.Keys) {
                if (!newValue.Contains(key)) {
					valueDifferenceAdder(differences, dictionaryPrefix, keyToString(key), originalValue[key], null);
				}
			}
		}

		private static string DictionaryToString(IDictionary dict, Func<object, string> keyToString, Func<object, string> valueToString) {
			if (dict == null) {
				return "null";
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			foreach (DictionaryEntry entry in dict) {
				sb.Append(keyToString(entry.Key));
				sb.Append("=");
				sb.Append(valueToString(entry.Value));
				sb.Append(", ");
			}

			// Remove final ", "
			if (sb.Length > 1) {
				// The separator is trimmed the same way as in EnumerableToString, so an empty
				// dictionary gives "{}".
				sb.Length -= 2; // Remove the last two characters (should be ", " from the last iteration)
			}
			sb.Append("}");
			return sb.ToString();
		}

		/// <summary>
		/// Elements are compared under prefix.name. Implementations add to differences and should
		/// not clear it.
		/// </summary>
		public delegate void DifferenceAdder<T>(List<Difference> differences, string prefix, string name, T originalValue, T newValue);

		#endregion
	}

	public class CollectDifferencesContext
    {
        public ISaveGameBase SaveGame;

    }

}
