/*
 * Turns an AssetAction codon's XML-bound settings into an AssetActionButton for one asset context.
 * BuildItem returns null unless CheckUser passes, the context state shares a bit with GetMask's
 * result, and ExtensionCheck accepts the file's extension; it then fills placeholders in the
 * action path.
 */
using System;

namespace Selsania.Flux.Core.Codons.Asset
{
	/// <summary>
	/// An Asset Action codon
	/// </summary>
	[Extensions.XmlCodonName("AssetAction")]
	public class AssetAction : AbstractPermissionCodon
	{
		[Extensions.XmlCodon("text")]
		private string text = "";

		[Extensions.XmlCodon("usemask")]
		private string usemask = "";

		[Extensions.XmlCodon("useextensions")]
		private string useextensions = "";

		[Extensions.XmlCodon("action")]
		private string action = "";

		[Extensions.XmlCodon("preaction")]
		private string preaction = "";

		[Extensions.XmlCodon("target")]
		private string target = "";

		/// <summary>
		/// Builds an AssetAction item
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="subItems"></param>
		/// <returns></returns>
		public override object BuildItem(object owner, System.Collections.ArrayList subItems)
		{
			if (!(owner is AssetActionContext))
				throw new Exception("AssetAction BuildItem must be passed an AssetActionContext object");

			// Permission check
			if (!CheckUser()) return null;

			AssetActionContext aac = (AssetActionContext)owner;

			// Mask check
			int Mask = GetMask();

			// Check if its appropriate
			if ((Mask & (int)aac.State) == 0) return null;

			// Extension check
			if (!ExtensionCheck(aac.Extension)) return null;

			// Build it
			string pathToUse = action;
			// Placeholders are replaced literally; {FILE} joins path and filename with '/', and
			// {FILEURL} resolves that same string through the page.
			pathToUse = pathToUse.Replace("{PATH}", aac.Path);
			pathToUse = pathToUse.Replace("{FILE}", aac.Path + "/" + aac.Filename);
			pathToUse = pathToUse.Replace("{FILEURL}", aac.Page.ResolveUrl(aac.Path + "/" + aac.Filename));
			return new global::Selsania.Flux.Core.Systems.Asset.AssetActionButton(text, pathToUse, preaction, target);
		}

		private bool ExtensionCheck(string ex)
		{
			// If nothing, does not apply
			if (useextensions == "") return true;

			// Split by semi-colon
			string[] exts = useextensions.Split(';');
			foreach (string a in exts)
			{
				// Each listed extension is uppercased but not trimmed, and ex is compared as
				// given, so a match needs an uppercase ex and entries without spaces.
				if (a.ToUpper() == ex) return true;
			}
			return false;
		}

		private int GetMask()
		{
			int ret = 0;
			string[] values = usemask.Split('|');
			// An empty usemask yields the default mask 7 instead of 0.
			if (usemask == "" || values.Length < 1) return 7;
			foreach (string a in values)
			{
				// Tokens match case-insensitively, so "root|Folder" ORs ROOT and FOLDER; unknown
				// tokens add nothing, and a mask of only unknown tokens stays 0, so BuildItem
				// returns null.
				string cmp = a.ToUpper();
				if (cmp == "ROOT") ret = ret | (int)AssetActionUse.ROOT;
				if (cmp == "FILE") ret = ret | (int)AssetActionUse.FILE;
				if (cmp == "FOLDER") ret = ret | (int)AssetActionUse.FOLDER;
			}
			return ret;
		}
	}
}
