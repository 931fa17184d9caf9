using System;

namespace Selsania.Flux.Core.Services.State
{
	/// <summary>
	/// A state class for handling recall and re-creation of UI data after a postback event. Each instance
	/// of the StateRemember class represents an individual state list that can be re-created by sending 
	/// the output of ToString, and can be translated back into objects by passing an encoded string to
	/// the constructor.
	/// </summary>
	public class StateRemember
	{
		/// <summary>
		/// Values are kept only as strings. The typed Recall overloads parse them back and fall
		/// back to the default on failure.
		/// </summary>
		private System.Collections.Hashtable Items = new System.Collections.Hashtable();

		/// <summary>
		/// A new instance of the StateRemember class
		/// </summary>
		public StateRemember()
		{

		}

		/// <summary>
		/// A new instance of the StateRemember class, loaded with a serialized StateRemember class
		/// </summary>
		/// <param name="LoadData">The encoded output from StateRemember.ToString</param>
		public StateRemember(string LoadData)
		{
			// Null or empty data gives an empty state instead of a parse attempt.
			if (!((LoadData == String.Empty) || (LoadData == null)))
				LoadItems(LoadData);
		}

		/// <summary>
		/// Remembers a value
		/// </summary>
		/// <param name="token">A string token identifying the key</param>
		/// <param name="value">The value to remember</param>
		public void Remember(string token, object value)
		{
			// A null value removes the token so it is not serialized. Any other value is stored by
			// ToString, which drops its type.
			if (value == null)
				Items.Remove(token);
			else
				Items[token] = value.ToString();
		}

		/// <summary>
		/// Recalls a string value by the supplied token. Returns defaultValue if the token could not be located
		/// </summary>
		/// <param name="token">The value to recall</param>
		/// <param name="defaultValue">The value to return if token is not found</param>
		/// <returns></returns>
		public string Recall(string token, string defaultValue)
		{
			object o = Items[token];
			if (o == null) return defaultValue;
			// This cast holds because Remember and LoadItems only ever store strings.
			return (string)o;
		}

		/// <summary>
		/// Recalls an integer value from the supplied token. Returns defaultValue if the token could not be located,
		/// or is not a valid instance of an Integer
		/// </summary>
		/// <param name="token">The value to recall</param>
		/// <param name="defaultValue">The value to return if token is not found</param>
		/// <returns></returns>
		public int Recall(string token, int defaultValue)
		{
			// The (string)null cast picks the string overload. Null then means the token is
			// missing.
			string stored = Recall(token, (string)null);
			if (stored == null) return defaultValue;

			try { return System.Int32.Parse(stored); }
			catch { return defaultValue; }
		}

		/// <summary>
		/// Recalls a boolean value from the supplied token. Returns defaultValue if the token could not be located,
		/// or is not a valid instance of an Boolean
		/// </summary>
		/// <param name="token">The value to recall</param>
		/// <param name="defaultValue">The value to return if token is not found</param>
		/// <returns></returns>
		public bool Recall(string token, bool defaultValue)
		{
			string stored = Recall(token, (string)null);
			if (stored == null) return defaultValue;

			// bool.Parse accepts "True" and "False" in any case, which is what bool.ToString
			// writes.
			try { return bool.Parse(stored); }
			catch { return defaultValue; }
		}

		/// <summary>
		/// Recalls a DateTime from the supplied token. Returns defaultValue if the token could not be located,
		/// or is not a valid instance of a DateTime
		/// </summary>
		/// <param name="token">The value to recall</param>
		/// <param name="defaultValue">The value to return if token is not found</param>
		/// <returns></returns>
		public DateTime Recall(string token, DateTime defaultValue)
		{
			string stored = Recall(token, (string)null);
			if (stored == null) return defaultValue;

			// The value is written with DateTime.ToString and read back with DateTime.Parse, both
			// using the current culture. A round trip needs the same culture at both ends.
			try { return DateTime.Parse(stored); }
                catch { return defaultValue; }
            }

            /// <summary>
            /// Recalls an enum value from the supplied token. Returns defaultValue if the token could not be located,
            /// or is not a valid instance of an Enum
            /// </summary>
            /// <param name="token">The value to recall</param>
            /// <param name="defaultValue">The value to return if token is not found</param>
            /// <returns></returns>
            public Enum Recall(string token, Enum defaultValue)
            {
                string stored = Recall(token, (string)null);
                if (stored == null) return defaultValue;

                try
                {
                    // Parsing ignores case and accepts names or numbers. With a null defaultValue,
                    // GetType throws inside the try, so null is returned.
                    return (Enum)Enum.Parse(defaultValue.GetType(), stored, true);
                }
                catch
                {
                    return defaultValue;
                }
            }

		/// <summary>
		/// A serialized form of the state object. This can be recreated by passing the output here to the constructor.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Each pair is written as "key~value" followed by a tab. For example, {"page":"2"}
			// becomes "page~2\t" before the outer encoding.
			string s = "";
			// Hashtable order is not defined, so the same content can serialize with its pairs in
			// a different order.
			foreach (System.Collections.DictionaryEntry de in Items)
			{
				// each part is encoded, so that a '~' or a tab inside it is not taken for a separator
				s += System.Web.HttpUtility.UrlEncode(de.Key.ToString());
				s += "~";
				s += System.Web.HttpUtility.UrlEncode(de.Value.ToString());
				s += "\t";
			}
            // The whole string is encoded a second time. This needs HttpContext.Current, and
            // LoadItems must undo this step first.
            return System.Web.HttpContext.Current.Server.UrlEncode(s);
		}

		/// <summary>
		/// Loads an encoded state string into the state object
		/// </summary>
		/// <param name="LoadData">The encoded state data</param>
		public void LoadItems(string LoadData)
		{
			// The table is cleared so loading replaces the current items instead of merging with
			// them.
			Items.Clear();
            // The steps run in reverse of ToString: outer decode, split on tabs and '~', then
            // decode each part.
            string decoded = System.Web.HttpContext.Current.Server.UrlDecode(LoadData);
            string[] pairs = decoded.Split('\t');
			foreach (string s in pairs)
			{
				string[] keyvalues = s.Split('~');
				// This also skips the empty piece after the final tab.
				if (keyvalues.Length != 2) continue;	// Malformed, Ignore
				Items[System.Web.HttpUtility.UrlDecode(keyvalues[0])] = System.Web.HttpUtility.UrlDecode(keyvalues[1]);
			}
		}
	}
}
