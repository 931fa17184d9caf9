namespace Selsania.Flux.Core.Systems.CMS.TemplateGallery {
    /// <summary>
    /// Relationship command of a content type (the Add/Deny elements of *.type.config).
    /// </summary>
    public enum ContentTypeRelationshipAction {
        /// <summary>
        /// Add allows the named type id, or every type when the id is "*", as a child. Deny removes
        /// it again.
        /// </summary>
        Add,
        Deny
    }
}
