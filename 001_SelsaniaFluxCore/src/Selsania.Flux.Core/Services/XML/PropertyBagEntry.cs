namespace Selsania.Flux.Core.Services.XML
{
	/// <summary>
	/// One key/value pair of a PropertyBag
	/// </summary>
	public class PropertyBagEntry
	{
		/// <summary>
		/// Both values start as "", never null.
		/// </summary>
		private string _Key = "";
		private string _Value = "";

		public string Key
		{
			get { return _Key; }
			set { _Key = value; }
		}

		public string Value
		{
			get { return _Value; }
			set { _Value = value; }
		}

		public PropertyBagEntry()
		{
		}
	}
}
