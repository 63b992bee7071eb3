using System;
using System.Collections.Generic;

namespace Renratix.Util {
	/// <summary>
	/// A reminder shown by the device at FireDate. It becomes read-only once it is handed to the
	/// device; its JSON form is what the device bridge receives.
	/// </summary>
	public class LocalNotification {
		const string TitleKey = "title";
		const string BodyKey = "body";
		const string ActionKey = "action";
		const string FireDateKey = "fireDate";

		string title;
		string body;
		string action;
		DateTime fireDate;
		bool readOnly;

		public LocalNotification() {
		}

		/// <summary>
		/// From the device's JSON form (fire date in milliseconds since 1970, UTC).
		/// </summary>
		public LocalNotification(Dictionary<string, object> dictionary, bool readOnly) {
			title = dictionary.Get<string>(TitleKey);
			body = dictionary.Get<string>(BodyKey);
			action = dictionary.Get<string>(ActionKey);
			fireDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime(dictionary.Get<long>(FireDateKey)).ToLocalTime();
			this.readOnly = readOnly;
		}

		public string Title {
			get { return title; }
			set { CheckWritable(); title = value; }
		}

		public string Body {
			get { return body; }
			set { CheckWritable(); body = value; }
		}

		public string Action {
			get { return action; }
			set { CheckWritable(); action = value; }
		}

		public DateTime FireDate {
			get { return fireDate; }
			set { CheckWritable(); fireDate = value; }
		}

		void CheckWritable() {
			if (readOnly) {
				throw new InvalidOperationException("The local notification is read-only once scheduled");
			}
		}

		public void MakeReadOnly() {
			readOnly = true;
		}

		public string ToJSON() {
			JSONObject json = new JSONObject();
			if (title != null) json[TitleKey] = title;
			if (body != null) json[BodyKey] = body;
			if (action != null) json[ActionKey] = action;
			json[FireDateKey] = (long)(fireDate.ToSecondsSince1970() * 1000);
			return json.ToString();
		}

		public override string ToString() {
			return ToJSON();
		}
	}
}
