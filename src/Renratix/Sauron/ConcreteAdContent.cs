using System;
using UnityEngine;
using Renratix.Util;

namespace Renratix.Sauron 
{
	/// <summary>
	/// Concrete ad content class. Holds the Concrete Ad information.
	/// IMPORTANT: PRIVATE CONSTRUCTOR! USE "GenerateConcreteAd"
	/// </summary>
	public class ConcreteAdContent
		: ContentListItem
	{
		private Conditional conditional;

		/// <summary>
		/// Initializes a new instance of the <see cref="Renratix.Sauron.ConcreteAdContent"/> class.
		/// </summary>
		private ConcreteAdContent(JSONObject ad)
			: base(ad)
		{
			// GenerateConcreteAd has already checked that "adID" exists; the number is truncated
			// to int.
			ID = (int)ad.GetNumber("adID");
			conditional = new Conditional(ad);
		}

		/// <summary>
		/// Generates a concrete ad!
		/// </summary>
		/// <returns>The concrete ad.</returns>
		/// <param name="ad">The JSON-formatted concrete ad to parse.</param>
		/// <param name="error">Outputs error details.</param>
		public static ConcreteAdContent GenerateConcreteAd(JSONObject ad, out String error)
		{
			error = null;
			// A null object gives null with a null error, unlike a missing ID, which sets an
			// error.
			if (ad == null) {
				return null;
			}
			
			if (!ad.ContainsKey("adID")) {
				error = "No ad ID";
				return null;
			}

			return new ConcreteAdContent(ad);
		}

		/// <summary>
		/// Gets a value indicating whether this ad can show.
		/// </summary>
		/// <value><c>true</c> if this ad <see cref="Renratix.Sauron.ConcreteAdContent"/> can show; otherwise, <c>false</c>.</value>
		public bool CanShow
		{
			get {
				// Evaluated again on every access, so the result can change between list loads.
				return conditional.Evaluate();
			}
		}

		/// <summary>
		/// Writes this ConcreteAdContent instance into a JSON-compatible object.
		/// </summary>
		/// <param name="obj">The object to write into</param>
		/// <returns>The object (which is the same as the input). If null is passed in, this is the newly-generated object.</returns>
		public override JSONObject ToJSON(JSONObject obj = null)
		{
			obj = base.ToJSON(obj);

			// Writes the conditional fields into the same object the base just filled, then adds
			// adID last.
			obj = conditional.ToJSON(obj);
			obj["adID"] = new JSONValue((long)ID);

			return obj;
		}
	}
}
