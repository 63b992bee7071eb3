/*
 * Wraps one property or field as getter and setter delegates, plus per-member behaviour built from
 * the member's attributes and the shared TypeInfo.TypeCache entry for its declared type. Both
 * constructors set Type before calling SetupAttributeValueCache, because that method looks up
 * TypeCache by Type. The member's attributes adjust the type-level delegates: they can switch off
 * difference checks, fix the value treated as trivial, allow null, allow null entries in nested
 * collections, or suppress difference collection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Renratix.Saving.SerializationReflection;
using UnityEngine;

namespace Renratix.Saving
{
    public class SerializedMember
    {
        public SerializedMember(PropertyInfo propertyInfo)
        {
            this.Setter = ReflectionUtils.GetSetMethod(propertyInfo);
            this.Getter = ReflectionUtils.GetGetMethod(propertyInfo);
            this.Type = propertyInfo.PropertyType;
            SetupAttributeValueCache(propertyInfo);
        }

        public SerializedMember(FieldInfo fieldInfo)
        {
            // Field access uses FieldInfo.SetValue and GetValue directly, passed as method groups
            // to the two delegate types.
            this.Setter = fieldInfo.SetValue;
            this.Getter = fieldInfo.GetValue;
            this.Type = fieldInfo.FieldType;
            SetupAttributeValueCache(fieldInfo);
        }

        public ReflectionUtils.GetDelegate Getter { get; private set;}
        public ReflectionUtils.SetDelegate Setter { get; private set;}
        public Type Type { get; private set;}

        public bool IgnoreDifferences {get; private set;}
        public Func<object, object, bool> DiffersFrom { get; private set; }
        public bool AlwaysTrivial { get; private set; }
        public Func<object, bool> IsTrivial { get; private set; }
        public bool Optional{ get; private set; }
        public Func<object, bool> Validate { get; private set; }
        public TypeInfo.CollectDifferencesMethod CollectDifferences { get; private set; }

        private void SetupAttributeValueCache(MemberInfo info)
        {
            IgnoreDifferences = (info.GetCustomAttributes(typeof(IgnoreDifferencesAttribute), false).Length > 0);
            // When IgnoreDifferencesAttribute is present, DiffersFrom stays null, so callers must
            // check IgnoreDifferences before using it.
            if (!IgnoreDifferences) {
                DiffersFrom = TypeInfo.TypeCache[this.Type].DiffersFrom;
            }

            AlwaysTrivial = info.GetCustomAttributes(typeof(IgnoreNonTrivialValueAttribute), false).Length > 0;
            // In the same way, IsTrivial stays null when AlwaysTrivial is set.
            if (!AlwaysTrivial) {
                object[] attrs = info.GetCustomAttributes(typeof(TrivialValueAttribute), false);
                object trivialValue;
                if (attrs.Length > 0) {
                    trivialValue = ((TrivialValueAttribute)attrs[0]).Value;
                } else {
                    trivialValue = null;
                    // With no TrivialValueAttribute, the trivial value is the type's default: null
                    // for reference types and a zero-initialised instance for value types, such as
                    // 0 for int or false for bool.
                    if (this.Type.IsValueType) {
                        trivialValue = Activator.CreateInstance(this.Type);
                    }
                }
                var isTrivialWithExplicitTrivialValue = TypeInfo.TypeCache[this.Type].IsTrivial;

                // The trivial value is captured once here, so every call compares against the same
                // object.
                this.IsTrivial = delegate (object obj)
                {
                    return isTrivialWithExplicitTrivialValue(obj, trivialValue);
                };
            }

            Optional = info.GetCustomAttributes (typeof(OptionalAttribute), false).Length > 0;
            bool recursivelyAllowNullEntries = info.GetCustomAttributes (typeof(AllowNullEntriesAttribute), false).Length > 0;
            var typeValidateMethod = TypeInfo.TypeCache[this.Type].Validate;
            // Optional becomes the flag for the member's own null value, and
            // AllowNullEntriesAttribute becomes the flag that the collection validators pass down
            // to every nested entry.
            this.Validate = delegate (object obj) 
            {
                return typeValidateMethod(obj, Optional, recursivelyAllowNullEntries);
            };
            bool doNotCollectDifferencesInThis = info.GetCustomAttributes(typeof(DoNotCollectDifferencesAttribute), false).Length > 0;
            if (doNotCollectDifferencesInThis) {
                // CollectNoDifferences has an empty body, so members marked this way add nothing
                // to the difference list.
                this.CollectDifferences = CollectNoDifferences;
            } else {
                this.CollectDifferences = TypeInfo.TypeCache[this.Type].CollectDifferences;
            }
        }

        void CollectNoDifferences (object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context)
        {
        }
    }
}
