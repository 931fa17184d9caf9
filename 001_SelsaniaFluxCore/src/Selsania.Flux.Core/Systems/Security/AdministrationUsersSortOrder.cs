namespace Selsania.Flux.Core.Systems.Security
{
    /// <summary>
    /// The AdministrationUser column to sort by, sent by name as @SortExpression
    /// </summary>
    public enum AdministrationUsersSortOrder
    {
        /// <summary>
        /// Member names are sent as text, so renaming one changes the sort value sent.
        /// </summary>
        PK_ID,
        EmailAddress,
        NT_Username,
        RealName,
        IsSuperUser
    }
}
