using System;

namespace Selsania.Flux.Core.Systems.CMS.TemplateGallery
{
	/// <summary>
	/// Encapsultes a request to relate or unrelate a content type from a section
	/// </summary>
	public class ContentTypeRelationshipInfo
	{
		/// <summary>
		/// The action that should occur on the content type
		/// </summary>
		public ContentTypeRelationshipAction Action
		{
			get
			{
                return _Action;
			}
		}

		/// <summary>
		/// The content type to act upon
		/// </summary>
		public string ContentTypeID
		{
			get
			{
                return _ContentTypeID;
			}
		}

		/// <summary>
		/// These defaults are always overwritten by the only constructor. Both values are read-only
		/// after construction.
		/// </summary>
		private ContentTypeRelationshipAction _Action = ContentTypeRelationshipAction.Add;
		private string _ContentTypeID = "";

		#region Constructor

		/// <summary>
		/// A new instance of the ContentTypeRelationshipInfo class
		/// </summary>
		/// <param name="act">The action to take on the sectionID:cid mapping</param>
		/// <param name="cid">The content type to act upon</param>
		public ContentTypeRelationshipInfo(ContentTypeRelationshipAction act, string cid)
		{
			_Action = act;
			// cid is stored as given, and null or empty is not checked.
			_ContentTypeID = cid;
		}

		#endregion
	}
}
