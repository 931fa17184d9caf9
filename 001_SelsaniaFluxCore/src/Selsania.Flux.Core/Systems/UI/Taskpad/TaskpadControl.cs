namespace Selsania.Flux.Core.Systems.UI.Taskpad
{
	/// <summary>
	/// Describes a control of the taskpad page: its id, its title and the path of its .ascx.
	/// </summary>
	public class TaskpadControl
	{
		private string _ID = "";
		public string ID
		{
			get { return _ID; }
		}

		private string _Title = "";
		public string Title
		{
			get { return _Title; }
		}

		private string _Ascx = "";
		public string Ascx
		{
			get { return _Ascx; }
		}

		public TaskpadControl(string id, string title, string ascx)
		{
			_ID = id;
			_Title = title;
			_Ascx = ascx;
		}
	}
}
