/*
 * Reads a content type definition from an XML file with a NodeType root: its ID, name, version
 * limit, form references, root flag, relationship rules and default field values. Add and Deny
 * relationship rules are only recorded while loading. BuildRelationships applies them against the
 * full list of types and fills the list of type IDs this type may contain. CanContain and
 * GetAllowedChildren read that list, so both report no children until BuildRelationships has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;

using Selsania.Flux.Core.Services.XML;

namespace Selsania.Flux.Core.Systems.CMS.TemplateGallery {
    public class ContentType {

        #region Properties

        /// <summary>
        /// The type ID.
        /// </summary>
        public string TypeID {
            get { return _TypeID; }
        }

        /// <summary>
        /// The type name.
        /// </summary>
        public string TypeName {
            get { return _TypeName; }
        }

        /// <summary>
        /// The number of versions to allow.
        /// </summary>
        public int LimitVersions {
            get { return _LimitVersions; }
        }

        /// <summary>
        /// The add form reference.
        /// </summary>
        public string AddForm {
            get { return _AddForm; }
        }

        /// <summary>
        /// The edit form reference.
        /// </summary>
        public string EditForm {
            get { return _EditForm; }
        }

        /// <summary>
        /// Edit history form reference.
        /// </summary>
        public string HistoryForm {
            get { return _HistoryForm; }
        }

        /// <summary>
        /// WorkFlow edit form.
        /// </summary>
        public string WFEditForm {
            get { return _WFEditForm; }
        }

        /// <summary>
        /// WorkFlow view form.
        /// </summary>
        public string WFViewForm {
            get { return _WFViewForm; }
        }

        /// <summary>
        /// Specifies if this can be used as a root.
        /// </summary>
        public bool AddRoot {
            get { return _AddRoot; }
        }

        /// <summary>
        /// Default fields to populate when this type was added.
        /// </summary>
        public ContentObjectData Fields {
            get { return _Fields; }
        }
        #endregion

        private string _TypeID = "";
        private string _TypeName = "";
        /// <summary>
        /// The same -1 is passed as the fallback when LimitVersions is loaded.
        /// </summary>
        private int _LimitVersions = -1;
        private string _AddForm = "";
        private string _EditForm = "";
        private string _HistoryForm = "";
        private string _WFEditForm = "";
        private string _WFViewForm = "";
        private bool _AddRoot = false;
        /// <summary>
        /// Rules are kept in document order, and BuildRelationships applies them in that order.
        /// </summary>
        private List<ContentTypeRelationshipInfo> _RelationCommands = new List<ContentTypeRelationshipInfo>();
        private ContentObjectData _Fields = new ContentObjectData();

        /// <summary>
        /// Holds type IDs, not objects; AddAllowedChild keeps each ID at most once.
        /// </summary>
        protected List<string> _CanContain = new List<string>();

        /// <summary>
        /// The file is loaded at construction, so any load or parse exception from XmlDocument.Load
        /// reaches the caller.
        /// </summary>
        internal ContentType(string XMLFile) {
            LoadFromXML(XMLFile);
        }

        private void LoadFromXML(string XMLFile) {
            XmlUtilityService utility = new XmlUtilityService();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the file, such as a DTD, are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(XMLFile);

            // ID, Name and LimitVersions are read relative to the root element, while the form
            // references below use absolute /NodeType paths.
            _TypeID = utility.GetSafe(doc.DocumentElement, "ID", "");
            _TypeName = utility.GetSafe(doc.DocumentElement, "Name", "Untitled type");
            _LimitVersions = utility.GetSafe(doc.DocumentElement, "LimitVersions", -1);
            _AddForm = utility.GetSafe(doc, "/NodeType/AddForm", "");
            _EditForm = utility.GetSafe(doc, "/NodeType/EditForm", "");
            _HistoryForm = utility.GetSafe(doc, "/NodeType/HistoryForm", "");
            _WFEditForm = utility.GetSafe(doc, "/NodeType/WFEditForm", "");
            _WFViewForm = utility.GetSafe(doc, "/NodeType/WFViewForm", "");
            // SelectSingleNode yields null when there is no Relationships element, and that null
            // is what gets passed to GetSafe.
            _AddRoot = utility.GetSafe(doc.SelectSingleNode("/NodeType/Relationships"), "AddRoot", false);

            XmlNode n;

            foreach (XmlNode relationship in utility.GetSafeChildren(doc, "/NodeType/Relationships")) {
                n = relationship;

                // Only children named Deny or Add become rules; any other child is ignored. The
                // inner text is a target type ID or "*".
                if (n.Name == "Deny")
                    _RelationCommands.Add(new ContentTypeRelationshipInfo(ContentTypeRelationshipAction.Deny, n.InnerText));

                if (n.Name == "Add")
                    _RelationCommands.Add(new ContentTypeRelationshipInfo(ContentTypeRelationshipAction.Add, n.InnerText));
            }

            foreach (XmlNode t in utility.GetSafeChildren(doc, "/NodeType/StaticData")) {
                n = t;
                // Each StaticData child's element name becomes the field key and its inner text
                // the value.
                _Fields.Add(n.Name, n.InnerText);
            }
        }

        /// <summary>
        /// Order matters: "Add *" then "Deny B" allows every type except B, while "Deny B" then
        /// "Add *" allows B as well. "*" includes this type itself.
        /// </summary>
        public void BuildRelationships(List<ContentType> All) {
            foreach (ContentTypeRelationshipInfo ctri in _RelationCommands) {
                if (ctri.Action == ContentTypeRelationshipAction.Add) {
                    if (ctri.ContentTypeID == "*") {
                        foreach (ContentType ct in All) {
                            AddAllowedChild(ct);
                        }
                    } else {
                        // A rule naming an unknown type ID is silently skipped.
                        ContentType ct = Find(All, ctri.ContentTypeID);
                        if (ct != null)
                            AddAllowedChild(ct);
                    }
                }

                if (ctri.Action == ContentTypeRelationshipAction.Deny) {
                    if (ctri.ContentTypeID == "*") {
                        foreach (ContentType ct in All) {
                            RemoveAllowedChild(ct);
                        }
                    } else {
                        ContentType ct = Find(All, ctri.ContentTypeID);
                        if (ct != null)
                            RemoveAllowedChild(ct);
                    }
                }
            }
        }

        /// <summary>
        /// The Contains check keeps IDs unique, which is why the single Remove in
        /// RemoveAllowedChild is enough.
        /// </summary>
        protected void AddAllowedChild(ContentType AllowedType) {
            if (!_CanContain.Contains(AllowedType.TypeID))
                _CanContain.Add(AllowedType.TypeID);
        }

        protected void RemoveAllowedChild(ContentType DenyType) {
            // Does nothing if the ID was never allowed.
            _CanContain.Remove(DenyType.TypeID);
        }

        /// <summary>
        /// Linear scan that returns the first type with a matching ID, or null. It reads nothing
        /// from this instance.
        /// </summary>
        public ContentType Find(List<ContentType> All, string ContentTypeID) {
            foreach (ContentType ct in All) {
                if (ct.TypeID == ContentTypeID)
                    return ct;
            }

            return null;
        }

        /// <summary>
        /// Uses an exact, case-sensitive string match against the allowed IDs.
        /// </summary>
        public bool CanContain(string ContentTypeID) {
            if (_CanContain.Contains(ContentTypeID))
                return true;
            return false;
        }

        public ContentType[] GetAllowedChildren() {
            List<ContentType> ret = new List<ContentType>();

            foreach (string s in _CanContain) {
                // Resolves IDs through ContentTypes.Types rather than the list given to
                // BuildRelationships. IDs it cannot find are dropped, and the results keep the
                // order of _CanContain.
                ContentType cType = ContentTypes.Types.GetByTypeID(s);
                if (cType != null)
                    ret.Add(cType);
            }

            return ret.ToArray();
        }
    }
}
