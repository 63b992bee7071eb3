/*
 * Wraps a list of JSONValues in the order they were added or parsed. Parsing is handed to
 * JSONObject's shared parser, so bad input logs an error and yields null. ToList turns each
 * element into a plain object with ToObject, and ToString writes the array back out, optionally
 * indented with tabs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Renratix {
    /// <summary>
    /// An ordered list of JSON values.
    /// </summary>
    public class JSONArray : IEnumerable<JSONValue> {
        private readonly List<JSONValue> values = new List<JSONValue>();

        public JSONArray() {
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public JSONArray(JSONArray array) {
            foreach (JSONValue value in array.values) {
                values.Add(new JSONValue(value));
            }
        }

        public int Length {
            get { return values.Count; }
        }

        public void Add(JSONValue value) {
            values.Add(value);
        }

        /// <summary>
        /// Parses a JSON array. Returns null (and logs the error) on bad input; text after the array is ignored.
        /// </summary>
        public static JSONArray Parse(string str) {
            // The first non-whitespace character must be '['. That makes ParseValue go to
            // ParseArray, so a non-null result always holds an array.
            int position = JSONObject.SkipWhitespace(str, 0);
            if (position >= str.Length || str[position] != '[') {
                JSONLogger.Error("JSON array expected at " + position);
                return null;
            }
            JSONValue value = JSONObject.ParseValue(str, ref position);
            return value == null ? null : value.Array;
        }

        public List<object> ToList() {
            List<object> list = new List<object>(values.Count);
            foreach (JSONValue value in values) {
                list.Add(value.ToObject());
            }
            return list;
        }

        /// <summary>
        /// In pretty mode each element goes on its own line, one tab deeper than indent, with the
        /// comma before the line break. For two elements at indent 0 this gives "[", newline, tab,
        /// first, ",", newline, tab, second, newline, "]".
        /// </summary>
        public string ToString(bool prettyPrint, int indent = 0) {
            StringBuilder builder = new StringBuilder("[");
            for (int i = 0; i < values.Count; ++i) {
                if (i > 0) {
                    builder.Append(',');
                }
                if (prettyPrint) {
                    builder.Append('\n').Append('\t', indent + 1);
                }
                builder.Append(values[i].ToString(prettyPrint, indent + 1));
            }
            // An empty array prints as "[]" in both modes.
            if (prettyPrint && values.Count > 0) {
                builder.Append('\n').Append('\t', indent);
            }
            return builder.Append(']').ToString();
        }

        public IEnumerator<JSONValue> GetEnumerator() {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
