/*
 * Represents one JSON value as a tagged union, where Type chooses which property holds the data;
 * the constructors and implicit conversions set Type together with that property. Numbers keep
 * double, long and ulong forms at once, and NumberType records which form the value was built
 * from, so serialization and ToObject return that form. ToString writes JSON, delegating objects
 * and arrays to JSONObject and JSONArray and escaping strings itself. ToObject turns the tree into
 * plain .NET values.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Renratix {
    public class JSONValue {
        public JSONValue(JSONValueType type) {
            Type = type;
        }

        public JSONValue(string str) {
            Type = JSONValueType.String;
            Str = str;
        }

        /// <summary>
        /// All three numeric forms are filled so any of them can be read; the casts drop the
        /// fraction, so 3.7 gives LongNumber 3 while ToString still prints 3.7.
        /// </summary>
        public JSONValue(double number) {
            Type = JSONValueType.Number;
            Number = number;
            LongNumber = (long)number;
            ULongNumber = (ulong)number;
            NumberType = JSONNumberType.Double;
        }

        public JSONValue(long number) {
            Type = JSONValueType.Number;
            LongNumber = number;
            Number = number;
            ULongNumber = (ulong)number;
            NumberType = JSONNumberType.Long;
        }

        public JSONValue(ulong number) {
            Type = JSONValueType.Number;
            ULongNumber = number;
            Number = number;
            LongNumber = (long)number;
            NumberType = JSONNumberType.ULong;
        }

        /// <summary>
        /// A null object becomes a JSON null rather than an Object with no contents.
        /// </summary>
        public JSONValue(JSONObject obj) {
            if(obj == null) {
                Type = JSONValueType.Null;
            } else {
                Type = JSONValueType.Object;
                Obj = obj;
            }
        }

        public JSONValue(JSONArray array) {
            Type = JSONValueType.Array;
            Array = array;
        }

        public JSONValue(bool boolean) {
            Type = JSONValueType.Boolean;
            Boolean = boolean;
        }

        /// <summary>
        /// Copies a value; objects and arrays get new containers built by the JSONObject and
        /// JSONArray copy constructors, and Parent is not copied.
        /// </summary>
        public JSONValue(JSONValue value) {
            Type = value.Type;
            switch(Type) {
            case JSONValueType.String:
                Str = value.Str;
                break;
            case JSONValueType.Boolean:
                Boolean = value.Boolean;
                break;
            case JSONValueType.Number:
                Number = value.Number;
                LongNumber = value.LongNumber;
                ULongNumber = value.ULongNumber;
                NumberType = value.NumberType;
                break;
            case JSONValueType.Object:
                // An Object-typed source with no Obj leaves Obj null in the copy.
                if(value.Obj != null) {
                    Obj = new JSONObject(value.Obj);
                }
                break;
            case JSONValueType.Array:
                Array = new JSONArray(value.Array);
                break;
            }
        }

        public JSONValueType Type {
            get; private set;
        }

        public JSONNumberType NumberType {
            get; private set;
        }

        public string Str {
            get;
            set;
        }

        public double Number {
            get;
            set;
        }

        public long LongNumber {
            get;
            set;
        }

        public ulong ULongNumber {
            get;
            set;
        }

        public JSONObject Obj {
            get;
            set;
        }

        public JSONArray Array {
            get;
            set;
        }

        public bool Boolean {
            get;
            set;
        }

        public JSONValue Parent {
            get;
            set;
        }

        /// <summary>
        /// These implicit conversions let plain strings, numbers, booleans, objects and arrays be
        /// used wherever a JSONValue is expected, each going through the matching constructor.
        /// </summary>
        public static implicit operator JSONValue(string str) {
            return new JSONValue(str);
        }

        public static implicit operator JSONValue(double number) {
            return new JSONValue(number);
        }

        public static implicit operator JSONValue(long number) {
            return new JSONValue(number);
        }

        public static implicit operator JSONValue(ulong number) {
            return new JSONValue(number);
        }

        public static implicit operator JSONValue(JSONObject obj) {
            return new JSONValue(obj);
        }

        public static implicit operator JSONValue(JSONArray array) {
            return new JSONValue(array);
        }

        public static implicit operator JSONValue(bool boolean) {
            return new JSONValue(boolean);
        }

        public override string ToString() {
            return ToString(false, 0);
        }

        /// <summary>
        /// prettyPrint and indent are passed on to JSONObject and JSONArray; scalar values ignore
        /// both.
        /// </summary>
        public string ToString(bool prettyPrint, int indent = 0) {
            switch(Type) {
            case JSONValueType.Object:
                return Obj.ToString(prettyPrint, indent);
            case JSONValueType.Array:
                return Array.ToString(prettyPrint, indent);
            case JSONValueType.Boolean:
                return Boolean ? "true" : "false";
            case JSONValueType.Number:
                switch(NumberType) {
                case JSONNumberType.Double:
                    // Invariant culture keeps the decimal separator a dot whatever the device
                    // locale, as JSON requires.
                    return Number.ToString(CultureInfo.InvariantCulture);
                case JSONNumberType.Long:
                    return LongNumber.ToString(CultureInfo.InvariantCulture);
                case JSONNumberType.ULong:
                    return ULongNumber.ToString(CultureInfo.InvariantCulture);
                }
                // Reached only for a NumberType outside the three handled ones.
                return "0";
            case JSONValueType.String:
                return "\"" + EscapeIllegalStringCharacters(Str) + "\"";
            case JSONValueType.Null:
                return "null";
            default:
                return "null";
            }
        }
        
        public static string EscapeIllegalStringCharacters(string str) {
            StringBuilder placeHolder = null;
            int length = str.Length;
            int midPoint = 0;
            for (int i = 0; i < length; ++i) {
                char c = str[i];
                if (c == '\"') {
                    AddEscape(str, i, "\\\"", ref midPoint, ref placeHolder);
                } else if (c == '\\') {
                    AddEscape(str, i, "\\\\", ref midPoint, ref placeHolder);
                } else if (c == '\b') {
                    AddEscape(str, i, "\\b", ref midPoint, ref placeHolder);
                } else if (c == '\f') {
                    AddEscape(str, i, "\\f", ref midPoint, ref placeHolder);
                } else if (c == '\n') {
                    AddEscape(str, i, "\\n", ref midPoint, ref placeHolder);
                } else if (c == '\r') {
                    AddEscape(str, i, "\\r", ref midPoint, ref placeHolder);
                } else if (c == '\t') {
                    AddEscape(str, i, "\\t", ref midPoint, ref placeHolder);
                } else if (c < 32 || c > 255) {
                    AddEscape(str, i, "\\u" + ((int)c).ToString("x4"), ref midPoint, ref placeHolder);
                }
            }
            // For the input a"b, the loop leaves a\" in the builder with midPoint 2, and this line
            // adds the final b.
            if (placeHolder != null) {
                placeHolder.Append(str.Substring(midPoint));
                return placeHolder.ToString();
            } else {
                return str;
            }
        }
        /// <summary>
        /// Appends the unescaped run from midPoint up to charIndex, then the escape, and moves
        /// midPoint past the replaced character so that character is never copied.
        /// </summary>
        private static void AddEscape(string sourceString, int charIndex, string escape, ref int midPoint, ref StringBuilder result) {
            if (result == null) {
                result = new StringBuilder();
            }
            result.Append(sourceString.Substring(midPoint, charIndex - midPoint));
            midPoint = charIndex + 1;
            result.Append(escape);
        }

        /// <summary>
        /// Converts to plain .NET values: dictionaries and lists via JSONObject and JSONArray,
        /// numbers boxed in the form named by NumberType, and null for a Null value.
        /// </summary>
        public object ToObject() {
            switch(Type) {
                case JSONValueType.Object:
                    return Obj.ToDictionary();
                case JSONValueType.Array:
                    return Array.ToList();
                case JSONValueType.Boolean:
                    return Boolean;
                case JSONValueType.String:
                    return Str;
                case JSONValueType.Number: {
                    switch(NumberType) {
                        case JSONNumberType.Long:
                            return LongNumber;
                        case JSONNumberType.ULong:
                            return ULongNumber;
                        case JSONNumberType.Double:
                            return Number;
                        default:
                            // An unknown number type yields a boxed int 0, not a long.
                            return 0;
                    }
                 }
                default:
                    return null;
            }
        }

    } //JSONValue
} //Renratix
