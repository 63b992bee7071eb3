/*
 * Stores string keys with JSONValues and holds the recursive-descent parser that JSONArray also
 * uses. Parse checks for '{', and ParseValue then dispatches on the first character to
 * ParseObject, ParseArray, ParseString, ParseNumber or the true/false/null literals. Each reader
 * takes position by ref and leaves it just past what it consumed. On failure a reader logs through
 * JSONLogger and returns C# null, and every caller passes that null straight up. The typed getters
 * turn a missing key into null, 0 or false, and MergedObject builds a new object instead of
 * changing either input.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Renratix {
    /// <summary>
    /// A JSON object: string keys with JSONValues, and the parser of the JSON library.
    /// </summary>
    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>> {
        /// <summary>
        /// Output key order follows this dictionary's enumeration. In parsed text a repeated key
        /// keeps its last value.
        /// </summary>
        private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

        public JSONObject() {
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public JSONObject(JSONObject other) {
            // Each value is rebuilt with JSONValue's copy constructor; the key strings are
            // immutable and can be shared.
            foreach (KeyValuePair<string, JSONValue> pair in other.values) {
                values[pair.Key] = new JSONValue(pair.Value);
            }
        }

        /// <summary>
        /// A missing key reads as null; setting a key replaces its value.
        /// </summary>
        public JSONValue this[string key] {
            get {
                JSONValue value;
                // TryGetValue turns a missing key into null instead of a KeyNotFoundException.
                return values.TryGetValue(key, out value) ? value : null;
            }
            set { values[key] = value; }
        }

        public bool ContainsKey(string key) {
            return values.ContainsKey(key);
        }

        public string GetString(string key) {
            JSONValue value = this[key];
            return value == null ? null : value.Str;
        }

        public double GetNumber(string key) {
            JSONValue value = this[key];
            // A missing key reads as 0, so it cannot be told apart from a stored 0.
            return value == null ? 0 : value.Number;
        }

        public bool GetBoolean(string key) {
            JSONValue value = this[key];
            // A missing key reads as false.
            return value != null && value.Boolean;
        }

        public JSONArray GetArray(string key) {
            JSONValue value = this[key];
            return value == null ? null : value.Array;
        }

        /// <summary>
        /// A copy of this object with the keys of over put over it; objects under the same key are merged the same way.
        /// </summary>
        public JSONObject MergedObject(JSONObject over) {
            // The merge starts from a copy, so this object is never changed.
            JSONObject merged = new JSONObject(this);
            if (over == null) {
                return merged;
            }
            foreach (KeyValuePair<string, JSONValue> pair in over.values) {
                JSONValue mine = merged[pair.Key];
                // Only when both sides hold objects is the merge recursive. For example,
                // {"a":{"x":1,"y":2}} merged with {"a":{"y":3}} gives {"a":{"x":1,"y":3}}. If
                // either side is not an object, such as an array or number, over's value replaces
                // the old one whole, and arrays are not merged element by element.
                if (mine != null && mine.Type == JSONValueType.Object && pair.Value.Type == JSONValueType.Object) {
                    merged[pair.Key] = mine.Obj.MergedObject(pair.Value.Obj);
                } else {
                    // Over's value is copied, so the result shares no values with over.
                    merged[pair.Key] = new JSONValue(pair.Value);
                }
            }
            return merged;
        }

        public Dictionary<string, object> ToDictionary() {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (KeyValuePair<string, JSONValue> pair in values) {
                dictionary[pair.Key] = pair.Value.ToObject();
            }
            return dictionary;
        }

        public override string ToString() {
            return ToString(false, 0);
        }

        public string ToString(bool prettyPrint, int indent = 0) {
            StringBuilder builder = new StringBuilder("{");
            bool first = true;
            foreach (KeyValuePair<string, JSONValue> pair in values) {
                if (!first) {
                    builder.Append(',');
                }
                first = false;
                if (prettyPrint) {
                    builder.Append('\n').Append('\t', indent + 1);
                }
                // Keys are escaped the same way as string values. Pretty mode adds a space after
                // the colon.
                builder.Append('"').Append(JSONValue.EscapeIllegalStringCharacters(pair.Key)).Append(prettyPrint ? "\": " : "\":");
                builder.Append(pair.Value.ToString(prettyPrint, indent + 1));
            }
            // Here first is still true only when there were no keys, so an empty object prints as
            // "{}".
            if (prettyPrint && !first) {
                builder.Append('\n').Append('\t', indent);
            }
            return builder.Append('}').ToString();
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator() {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Parses a JSON object. Returns null (and logs the error) on bad input. Text after the object is ignored
        /// (configuration files carry their signature after it).
        /// </summary>
        public static JSONObject Parse(string str) {
            int position = SkipWhitespace(str, 0);
            // Any text after the closing brace is never examined.
            if (position >= str.Length || str[position] != '{') {
                JSONLogger.Error("JSON object expected at " + position);
                return null;
            }
            JSONValue value = ParseValue(str, ref position);
            return value == null ? null : value.Obj;
        }

        internal static int SkipWhitespace(string str, int position) {
            while (position < str.Length && char.IsWhiteSpace(str[position])) {
                ++position;
            }
            return position;
        }

        /// <summary>
        /// Reads the value at position and moves position past it; null (error logged) on bad input.
        /// </summary>
        internal static JSONValue ParseValue(string str, ref int position) {
            // Each value skips its own leading whitespace, so callers need only skip whitespace
            // before delimiters.
            position = SkipWhitespace(str, position);
            if (position >= str.Length) {
                JSONLogger.Error("Unexpected end of JSON");
                return null;
            }
            char c = str[position];
            if (c == '{') {
                return ParseObject(str, ref position);
            }
            if (c == '[') {
                return ParseArray(str, ref position);
            }
            if (c == '"') {
                string text = ParseString(str, ref position);
                return text == null ? null : new JSONValue(text);
            }
            // A number must start with '-' or a digit. A leading '+' or '.' falls through to the
            // unexpected-character error.
            if (c == '-' || char.IsDigit(c)) {
                return ParseNumber(str, ref position);
            }
            // CompareOrdinal compares at most four characters, so a truncated "tru" at the end of
            // the text compares unequal instead of reading past it. Only the letters themselves
            // are checked, and what follows is left to the caller.
            if (string.CompareOrdinal(str, position, "true", 0, 4) == 0) {
                position += 4;
                return new JSONValue(true);
            }
            if (string.CompareOrdinal(str, position, "false", 0, 5) == 0) {
                position += 5;
                return new JSONValue(false);
            }
            if (string.CompareOrdinal(str, position, "null", 0, 4) == 0) {
                position += 4;
                // JSON null becomes a JSONValue of type Null, so a C# null return still always
                // means a parse error.
                return new JSONValue(JSONValueType.Null);
            }
            JSONLogger.Error("Unexpected character '" + c + "' in JSON at " + position);
            return null;
        }

        private static JSONValue ParseObject(string str, ref int position) {
            JSONObject obj = new JSONObject();
            // The + 1 steps over the '{'.
            position = SkipWhitespace(str, position + 1);
            // The empty object is handled before the loop, so "{}" is not required to hold a key.
            if (position < str.Length && str[position] == '}') {
                ++position;
                return new JSONValue(obj);
            }
            while (true) {
                position = SkipWhitespace(str, position);
                if (position >= str.Length || str[position] != '"') {
                    JSONLogger.Error("JSON key expected at " + position);
                    return null;
                }
                string key = ParseString(str, ref position);
                if (key == null) {
                    return null;
                }
                position = SkipWhitespace(str, position);
                if (position >= str.Length || str[position] != ':') {
                    JSONLogger.Error("':' expected in JSON at " + position);
                    return null;
                }
                // Steps over the ':'.
                ++position;
                JSONValue value = ParseValue(str, ref position);
                if (value == null) {
                    return null;
                }
                // A repeated key overwrites the earlier value.
                obj.values[key] = value;
                position = SkipWhitespace(str, position);
                if (position < str.Length && str[position] == ',') {
                    // After a comma the loop demands another key, so a trailing comma as in
                    // {"a":1,} fails with "JSON key expected".
                    ++position;
                } else if (position < str.Length && str[position] == '}') {
                    ++position;
                    return new JSONValue(obj);
                } else {
                    JSONLogger.Error("',' or '}' expected in JSON at " + position);
                    return null;
                }
            }
        }

        private static JSONValue ParseArray(string str, ref int position) {
            JSONArray array = new JSONArray();
            position = SkipWhitespace(str, position + 1);
            if (position < str.Length && str[position] == ']') {
                ++position;
                return new JSONValue(array);
            }
            while (true) {
                // A trailing comma as in [1,] reaches ParseValue at ']' and fails as an unexpected
                // character.
                JSONValue value = ParseValue(str, ref position);
                if (value == null) {
                    return null;
                }
                array.Add(value);
                position = SkipWhitespace(str, position);
                if (position < str.Length && str[position] == ',') {
                    ++position;
                } else if (position < str.Length && str[position] == ']') {
                    ++position;
                    return new JSONValue(array);
                } else {
                    JSONLogger.Error("',' or ']' expected in JSON at " + position);
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the quoted string at position (which holds the opening quote) and unescapes it.
        /// </summary>
        private static string ParseString(string str, ref int position) {
            StringBuilder builder = new StringBuilder();
            // Steps over the opening quote.
            ++position;
            while (position < str.Length) {
                // The post-increment leaves position past every character read, so returning at
                // the closing quote leaves position just after it.
                char c = str[position++];
                if (c == '"') {
                    return builder.ToString();
                }
                // Raw control characters, such as a literal newline, are kept as they are.
                if (c != '\\') {
                    builder.Append(c);
                    continue;
                }
                if (position >= str.Length) {
                    // A backslash as the last character ends the loop and is reported as an
                    // unterminated string.
                    break;
                }
                c = str[position++];
                switch (c) {
                case 'b': builder.Append('\b'); break;
                case 'f': builder.Append('\f'); break;
                case 'n': builder.Append('\n'); break;
                case 'r': builder.Append('\r'); break;
                case 't': builder.Append('\t'); break;
                case 'u':
                    int code;
                    if (position + 4 > str.Length || !int.TryParse(str.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) {
                        JSONLogger.Error("Bad \\u escape in JSON at " + position);
                        return null;
                    }
                    builder.Append((char)code);
                    position += 4;
                    break;
                default:
                    // \" \\ \/ and any other escaped character stand for themselves.
                    builder.Append(c);
                    break;
                }
            }
            JSONLogger.Error("Unterminated string in JSON");
            return null;
        }

        private static JSONValue ParseNumber(string str, ref int position) {
            int start = position;
            // The scan takes any run of digits, signs, '.', 'e' and 'E' without checking their
            // order, and the TryParse calls below decide validity. For example, "1-2" is taken
            // whole, fails every parse, and is reported as a bad number.
            bool integer = true;
            while (position < str.Length) {
                char c = str[position];
                // Any '.', 'e' or 'E' skips the integer parses. For example, "1e3" becomes the
                // double 1000.
                if (c == '.' || c == 'e' || c == 'E') {
                    integer = false;
                } else if (!char.IsDigit(c) && c != '-' && c != '+') {
                    break;
                }
                ++position;
            }
            string text = str.Substring(start, position - start);
            if (integer) {
                long longNumber;
                // Integers in the long range, negative ones included, are stored as Long.
                if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longNumber)) {
                    return new JSONValue(longNumber);
                }
                ulong ulongNumber;
                // NumberStyles.None rejects a sign, so only positive values above long.MaxValue
                // become ULong. For example, 18446744073709551615 is stored as ULong, while
                // -9223372036854775809 falls through to double.
                if (ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out ulongNumber)) {
                    return new JSONValue(ulongNumber);
                }
            }
            double number;
            // Integers too large even for ulong also end up here as doubles, and their precision
            // is lost.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                return new JSONValue(number);
            }
            // The error reports start, because position has already moved past the text.
            JSONLogger.Error("Bad number '" + text + "' in JSON at " + start);
            return null;
        }
    }
}
