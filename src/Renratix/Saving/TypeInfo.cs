/*
 * Builds, for each runtime type, delegates that decide whether two values differ, whether a value
 * counts as trivial against a given trivial value, whether a value is valid, and how differences
 * are recorded. For each concern the constructor prefers a public method the type itself declares
 * (DiffersFrom, HasNontrivialData, Validate, CollectDifferences) and calls it through reflection.
 * Otherwise it falls back to array, IList, IDictionary or plain-equality handlers. The collection
 * handlers look up each element's runtime type in the static TypeCache, so nested collections and
 * custom types are handled at every depth. TypeCache is one dictionary shared by every caller,
 * SerializedMember included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Renratix.Saving.SerializationReflection;

namespace Renratix.Saving
{
    public class TypeInfo
    {
        /// <summary>
        /// This is the signature every difference collector shares: updated comes before original,
        /// and prefix and name together give the path of the value being compared.
        /// </summary>
        public delegate void CollectDifferencesMethod(object updated, object original, List<Difference> differences, 
                                                      string prefix, string name, CollectDifferencesContext context);

        /// <summary>
        /// Each of the four concerns is chosen on its own, so a type can supply its own DiffersFrom
        /// and still use the fallback Validate. In every chain the array test comes before IList,
        /// because arrays also implement IList.
        /// </summary>
        public TypeInfo(Type type)
        {
            // Only a public DiffersFrom whose single parameter is the type itself is matched. The
            // wrapper settles the null cases first (one side null means different, both null means
            // equal), so the type's method is only invoked on a non-null instance.
            MethodInfo differsFromMethod = type.GetMethod("DiffersFrom", new Type[] { type });
            if (differsFromMethod != null) {
                this.DiffersFrom = delegate(object obj1, object obj2) 
                {
                    if (((obj1 == null) != (obj2 == null))) {
                        return true;
                    }
                    if (obj1 == null) {
                        return false;
                    }
                    return (bool)differsFromMethod.Invoke(obj1, new object[] { obj2 });
                };
            } else if (type.IsArray) {
                this.DiffersFrom = ArrayDiffersFrom;
            } else if (typeof(IList).IsAssignableFrom(type)) {
                this.DiffersFrom = ListDiffersFrom;
            } else if (typeof(IDictionary).IsAssignableFrom(type)) {
                this.DiffersFrom = DictionaryDiffersFrom;
            } else {
                this.DiffersFrom = GenericDiffersFrom;
            }

            // The one-argument form receives the trivial value and decides for itself, while a
            // null value counts as trivial without calling it. Either form is used only if it
            // returns bool.
            MethodInfo nontrivialMethodWithParameter = type.GetMethod("HasNontrivialData", new Type[] { typeof(object) });
            if (nontrivialMethodWithParameter != null && nontrivialMethodWithParameter.ReturnType == typeof(bool)) {
                this.IsTrivial = delegate(object obj, object trivial)
                {
                    if (obj == null) {
                        return true;
                    }
                    return !(bool)nontrivialMethodWithParameter.Invoke(obj, new object[] { trivial });
                };
            } else {
                // The parameterless form cannot see the trivial value. So equality with that
                // value, or null, is tested first, and the method only decides the remaining
                // cases.
                MethodInfo nontrivialMethod = type.GetMethod("HasNontrivialData", ReflectionUtils.EmptyTypes);
                if (nontrivialMethod != null && nontrivialMethod.ReturnType == typeof(bool)) {
                    this.IsTrivial = delegate(object obj, object trivial)
                    {
                        if (Object.Equals(obj, trivial) || obj == null) {
                            return true;
                        }
                        // Old style HasNontrivialData(); just call it. Extra calls won't hurt.
                        return !(bool)nontrivialMethod.Invoke(obj, ReflectionUtils.EmptyObjects);
                    };
                } else if (type.IsArray) {
                    this.IsTrivial = ArrayIsTrivial;
                } else if (typeof(IList).IsAssignableFrom(type)) {
                    this.IsTrivial = ListIsTrivial;
                } else if (typeof(IDictionary).IsAssignableFrom(type)) {
                    this.IsTrivial = DictionaryIsTrivial;
                } else {
                    // In the fallback, a value is trivial only when it equals the trivial value.
                    // For example, an int with trivial value 0 is trivial at 0 and non-trivial at
                    // 5.
                    this.IsTrivial = delegate(object obj, object trivial)
                    {
                        return Object.Equals(trivial, obj);
                    };
                }
            }
            // IsTrivialDefault fixes the trivial value to the type's default: null for reference
            // types and a zero-initialised instance for value types. The collection handlers use
            // it to test each element.
            object defaultValue = null;
            if (type.IsValueType) {
                defaultValue = Activator.CreateInstance(type);
            }
            this.IsTrivialDefault = delegate(object obj)
            {
                return IsTrivial(obj, defaultValue);
            };

            MethodInfo validateMethod = type.GetMethod("Validate", ReflectionUtils.EmptyTypes);
            bool shouldCallValidateMethod = validateMethod != null &&
                validateMethod.ReturnType == typeof(bool);
            if (shouldCallValidateMethod) {
                // A null value passes only when optional is set. The recursive flag is not
                // consulted here, because the type's own Validate takes no arguments.
                this.Validate = delegate(object obj, bool optional, bool recursive) 
                {
                    if (obj == null && !optional) {
                        return false;
                    }
                    return obj == null || (bool)validateMethod.Invoke(obj, ReflectionUtils.EmptyObjects);
                };
            } else if (type.IsArray) {
                this.Validate = ArrayValidate;
            } else if (typeof(IList).IsAssignableFrom(type)) {
                this.Validate = ListValidate;
            } else if (typeof(IDictionary).IsAssignableFrom(type)) {
                this.Validate = DictionaryValidate;
            } else {
                this.Validate = ValidateOtherObjects;
            }

            // This matches a public CollectDifferences(original, differences, path, context). It
            // is invoked on updated, and the path it receives already has name appended to prefix.
            MethodInfo collectDifferenceMethod = type.GetMethod("CollectDifferences",
                new Type[] { type, typeof(List<Difference>), typeof(string), typeof(CollectDifferencesContext) });
            if (collectDifferenceMethod != null) {
                this.CollectDifferences = delegate (object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context) 
                {
                    collectDifferenceMethod.Invoke(updated, new object[] { original, differences,
                            Difference.AppendPath(prefix, name), context });
                };
            } else if (type.IsArray || typeof(IList).IsAssignableFrom(type)) {
                // Arrays and lists share the same enumerable collector.
                this.CollectDifferences = EnumerableCollectDifferences;
            } else if (typeof(IDictionary).IsAssignableFrom(type)) {
                this.CollectDifferences = DictionaryCollectDifferences;
            } else {
                this.CollectDifferences = OtherCollectDifferences;
            }
        }

        public Func<object, object, bool> DiffersFrom { get; private set; }
        public Func<object, object, bool> IsTrivial { get; private set; }
        public Func<object, bool> IsTrivialDefault { get; private set; }
        public Func<object, bool, bool, bool> Validate { get; private set; }
        public CollectDifferencesMethod CollectDifferences { get; private set; }


        /// <summary>
        /// Uses plain value equality through Object.Equals, which handles a null on either side.
        /// </summary>
        static bool GenericDiffersFrom(object obj1, object obj2)
        {
            return !Object.Equals(obj1, obj2);
        }

        /// <summary>
        /// The null rules match the reflected DiffersFrom wrapper. Two arrays differ when their
        /// first-dimension lengths differ or when any pair of elements at the same index differs;
        /// for example, {1,2} and {1,3} differ at index 1.
        /// </summary>
        static bool ArrayDiffersFrom(object obj1, object obj2)
        {
            if (((obj1 == null) != (obj2 == null))) {
                return true;
            }
            if (obj1 == null) {
                return false;
            }
            Array array1 = (Array)obj1;
            Array array2 = (Array)obj2;
            if (array1.GetLength(0) != array2.GetLength(0)) {
                return true;
            }
            int count = array1.GetLength(0);
            for (int i = 0; i < count; ++i)
            {
                object value1 = array1.GetValue(i);
                object value2 = array2.GetValue(i);
                if (CollectionValuesDiffer(value1, value2)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists are compared the same way, by count and then index by index, so the order of
        /// elements matters.
        /// </summary>
        static bool ListDiffersFrom(object obj1, object obj2)
        {
            if (((obj1 == null) != (obj2 == null))) {
                return true;
            }
            if (obj1 == null) {
                return false;
            }
            IList list1 = (IList)obj1;
            IList list2 = (IList)obj2;
            if (list1.Count != list2.Count) {
                return true;
            }
            int count = list1.Count;
            for (int i = 0; i < count; ++i) {
                object value1 = list1[i];
                object value2 = list2[i];
                if (CollectionValuesDiffer(value1, value2)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Equal counts, plus every key of dict1 being present in dict2, mean the two key sets are
        /// identical. That is why only dict1's keys are walked, with the values compared key by
        /// key.
        /// </summary>
        private static bool DictionaryDiffersFrom(object obj1, object obj2)
        {
            if (((obj1 == null) != (obj2 == null))) {
                return true;
            }
            if (obj1 == null) {
               return false;
            }
            var dict1 = (IDictionary)obj1;
            var dict2 = (IDictionary)obj2;
            if (dict1.Count != dict2.Count) {
                return true;
            }
            foreach (object key in dict1.Keys)
            {
                object value1 = dict1[key];
                if (!dict2.Contains(key)) {
                    return true;
                }
                object value2 = dict2[key];
                if (CollectionValuesDiffer(value1, value2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Elements are compared by their runtime type rather than the declared element type, so
        /// nested collections and custom DiffersFrom methods apply. Values of different runtime
        /// types count as different before any equality test; for example, a boxed 1 (int) differs
        /// from a boxed 1L (long).
        /// </summary>
        private static bool CollectionValuesDiffer(object value1, object value2)
        {
            if ((value1 == null != (value2 == null))) {
                return true;
            }
            if (value1 == null) {
                return false;
            }
            Type type = value1.GetType();
            if (type != value2.GetType()) {
                // just in case one is derived
                return true;
            }
            return TypeCache[type].DiffersFrom(value1, value2);
        }

        /// <summary>
        /// A collection is trivial when it equals the trivial value, when it is null, or when every
        /// non-null element is trivial against its own runtime type's default; null elements are
        /// skipped. For example, int[] {0, 0} is trivial, but {0, 3} is not, because 3 is not the
        /// default 0. An empty array is trivial.
        /// </summary>
        private static bool ArrayIsTrivial(object obj, object trivial)
        {
            if (Object.Equals(obj, trivial) || obj == null) {
                return true;
            }
            Array array = (Array)obj;
            foreach (object val in array) {
                if (val != null && !TypeCache[val.GetType()].IsTrivialDefault(val)) {
                    return false;
                }
            }
            return true;
        }

        private static bool ListIsTrivial(object obj, object trivial)
        {
            if (Object.Equals(obj, trivial) || obj == null) {
                return true;
            }
            IList list = (IList)obj;
            foreach (object val in list) {
                if (val != null && !TypeCache[val.GetType()].IsTrivialDefault(val)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The dictionary is trivial only if both its keys and its values are trivial.
        /// </summary>
        private static bool DictionaryIsTrivial(object obj, object trivial)
        {
            if (Object.Equals(obj, trivial) || obj == null) {
                return true;
            }
            var dict = (IDictionary)obj;
            foreach (DictionaryEntry entry in dict)
            {
                if (entry.Key != null && !TypeCache[entry.Key.GetType()].IsTrivialDefault(entry.Key)) {
                    return false;
                }
                if (entry.Value != null && !TypeCache[entry.Value.GetType()].IsTrivialDefault(entry.Value)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// nullAllowed governs the collection itself, while nullEntriesAllowed governs each element
        /// and is handed down unchanged.
        /// </summary>
        private static bool ArrayValidate(object obj, bool nullAllowed, bool nullEntriesAllowed)
        {
            if (obj == null) {
                return nullAllowed;
            }
            Array array = (Array)obj;
            foreach (object val in array) {
                if (!ValidateEntry(val, nullEntriesAllowed)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A non-null entry is validated with nullEntriesAllowed passed as both flags, so the
        /// null-entry rule reaches nested collections at any depth.
        /// </summary>
        private static bool ValidateEntry(object obj, bool nullEntriesAllowed)
        {
            if (obj == null) {
                return nullEntriesAllowed;
            }
            return TypeCache[obj.GetType()].Validate(obj, nullEntriesAllowed, nullEntriesAllowed);
        }

        private static bool ListValidate(object obj, bool nullAllowed, bool nullEntriesAllowed)
        {
            if (obj == null) {
                return nullAllowed;
            }
            IList list = (IList)obj;
            foreach (object val in list) {
                if (!ValidateEntry(val, nullEntriesAllowed)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keys and values are checked with the same null-entry rule.
        /// </summary>
        private static bool DictionaryValidate(object obj, bool nullAllowed, bool nullEntriesAllowed)
        {
            if (obj == null) {
                return nullAllowed;
            }
            IDictionary dict = (IDictionary)obj;
            foreach (DictionaryEntry val in dict) {
                if (!ValidateEntry(val.Key, nullEntriesAllowed)) {
                    return false;
                }
                if (!ValidateEntry(val.Value, nullEntriesAllowed)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This handles types that are not collections and have no bool Validate(): any non-null
        /// value is valid.
        /// </summary>
        private static bool ValidateOtherObjects(object obj, bool nullAllowed, bool nullEntriesAllowed)
        {
            if (obj == null) {
                return nullAllowed;
            }
            return true;
        }

        /// <summary>
        /// Original is passed before updated. Each element pair is handed back to AddIfDifferent
        /// with the same context, so element-level differences recurse by runtime type.
        /// </summary>
        static void EnumerableCollectDifferences(object updated, object original, List<Difference> differences,
                                                 string prefix, string name, CollectDifferencesContext context)
        {
            Difference.CollectEnumerableDifferences(differences, Difference.AppendPath(prefix, name),
                                                    (IEnumerable)original, (IEnumerable)updated, null,
                                                    delegate(List<Difference> ldiffs, string lprefix, string lname, object lorig, object lnewv) 
                                                    {
                                                        AddIfDifferent(ldiffs, lprefix, lname, lorig, lnewv, context);
                                                    });
        }

        /// <summary>
        /// This works like the enumerable case, but with dictionary entries; the per-entry callback
        /// also goes through AddIfDifferent.
        /// </summary>
        static void DictionaryCollectDifferences(object updated, object original, List<Difference> differences, 
                                                 string prefix, string name, CollectDifferencesContext context)
        {
            Difference.CollectDictionaryDifferences(differences, Difference.AppendPath(prefix, name), 
                                                    (IDictionary)original, (IDictionary)updated, null, null, 
                                                    delegate(List<Difference> ldiffs, string lprefix, string lname, object lorig, object lnewv)
                                                    {
                                                        AddIfDifferent(ldiffs, lprefix, lname, lorig, lnewv, context);
                                                    });
        }

        /// <summary>
        /// In this leaf case the whole value goes to Difference.AddNewIfDifferent, with prefix and
        /// name passed unchanged.
        /// </summary>
        static void OtherCollectDifferences(object updated, object original, List<Difference> differences, 
                                            string prefix, string name, CollectDifferencesContext context)
        {
            Difference.AddNewIfDifferent(differences, prefix, name, original, updated);
        }

        /// <summary>
        /// Decides, for each element pair, whether to record a whole-value difference or descend
        /// into it. If one side is null, the difference is recorded; if both are null, nothing
        /// happens. If the new value is not an instance of the original's runtime type, it is
        /// recorded as a whole. Otherwise the code descends with the original's TypeInfo, which
        /// reaches a type's own collector, another collection walk, or OtherCollectDifferences. A
        /// new value of a derived type still descends.
        /// </summary>
        static void AddIfDifferent(List<Difference> differences, string prefix, string name, object originalValue, 
                                   object newValue, CollectDifferencesContext context)
        {
            if (((originalValue == null) != (newValue == null))) {
                Difference.AddNewIfDifferent(differences, prefix, name, originalValue, newValue);
                return;
            }
            
            if (originalValue == null) {
                return;
            }
            
            if (!originalValue.GetType().IsInstanceOfType(newValue)) {
                Difference.AddNewIfDifferent(differences, prefix, name, originalValue, newValue);
                return;
            }
            
            TypeInfo info = TypeCache[originalValue.GetType()];
            info.CollectDifferences(newValue, originalValue, differences, prefix, name, context);
        }

        static TypeInfo TypeValueFactory(Type type)
        {
            return new TypeInfo(type);
        }

        /// <summary>
        /// This is static and shared by every caller. It is constructed with TypeValueFactory,
        /// which builds a TypeInfo for a given Type.
        /// </summary>
        public static readonly IDictionary<Type, TypeInfo> TypeCache = new ReflectionUtils.ThreadSafeDictionary<Type, TypeInfo>(TypeValueFactory);
    }
}
