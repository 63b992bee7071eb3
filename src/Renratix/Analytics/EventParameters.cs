/*
 * Carries one analytics event made of a target bitmask naming the services that should take it, a
 * name, Google-style action, label and amount fields, and a free-form parameter dictionary.
 * Factory methods build the usual shape for each service. GetFormattedParameters lets a backend
 * swap Item values for its own form without changing the stored dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Analytics
{
    public class EventParameters : IEnumerable
    {
        public String EventName;
        public String Action;
        public String Label;
        public Int64 Amount;

        public Dictionary<String, object> Parameters;
        public AnalyticsTarget Target;

        /// <summary>
        /// Chains to the two-argument constructor, then replaces its fresh dictionary with the
        /// argument. The Google factories pass null here, so their events have no dictionary and
        /// GetFormattedParameters returns null for them.
        /// </summary>
        public EventParameters(AnalyticsTarget target, string eventName, string action, string label, Int64? amount, Dictionary<String, object> parameters) : this(target, eventName)
        {
            Action = action;
            Label = label;
            // A missing amount becomes 0, so backends can't tell an amount that wasn't given from
            // an explicit zero.
            Amount = amount == null ? 0 : amount.Value;
            Parameters = parameters;
        }

        public EventParameters(AnalyticsTarget target, string eventName)
        {
            Target = target;
            EventName = eventName;
            Parameters = new Dictionary<String, object>();
        }

        public static EventParameters ToGoogle(string category, string action, string label, Int64? amount = null)
        {
            return new EventParameters(AnalyticsTarget.Google, category, action, label, amount, null);
        }

        public static EventParameters ToGoogleAndAdjust(string category, string action, string label, Int64? amount = null)
        {
            // Flags combine with bitwise OR and each backend tests its own bit with AND, so this
            // single event passes both the Google and the Adjust checks.
            return new EventParameters(AnalyticsTarget.Google | AnalyticsTarget.Adjust, category, action, label, amount, null);
        }

        public static EventParameters ToFacebook(string eventName, string parameterName = null, object parameterValue = null)
        {
            var ep = new EventParameters(AnalyticsTarget.Facebook, eventName);
            // A parameter is stored only when both the name is non-empty and the value is
            // non-null. Otherwise the event goes out with an empty dictionary.
            if (!string.IsNullOrEmpty(parameterName) && parameterValue != null)
            {
                ep.Parameters[parameterName] = parameterValue;
            }
            return ep;
        }

        public void Add(string key, System.Object value)
        {
            // Dictionary.Add throws on a duplicate key, unlike the indexer setter below, which
            // overwrites.
            Parameters.Add(key, value);
        }

        public object this[string key]
        {
            get { return Parameters.Get<System.Object, System.String, System.Object>(key, null); }
            set { Parameters[key] = value; }
        }

        public IEnumerator GetEnumerator()
        {
            return Parameters.GetEnumerator();
        }

        /// <summary>
        /// When no value is an Item, this returns the stored dictionary itself, so callers must not
        /// modify the result. Example: {a:1} comes back as Parameters, while {a:1, b:item} yields a
        /// new {a:1, b:itemFormatter(item)}.
        /// </summary>
        public Dictionary<string, object> GetFormattedParameters(Func<Item, object> itemFormatter)
        {
            if (Parameters == null)
            {
                return null;
            }

            // Convert Item objects
            Dictionary<string, object> parameters = null;
            foreach (KeyValuePair<string, object> pair in Parameters)
            {
                if (pair.Value is Item)
                {
                    if (parameters == null)
                    {
                        // The copy is made lazily on the first Item, before any write, so the loop
                        // only writes to the copy and the dictionary being enumerated is never
                        // changed mid-loop.
                        parameters = new Dictionary<string, object>(Parameters);
                    }

                    parameters[pair.Key] = itemFormatter((Item)pair.Value);
                }
            }
            
            return parameters == null ? Parameters : parameters;
        }
    }
}
