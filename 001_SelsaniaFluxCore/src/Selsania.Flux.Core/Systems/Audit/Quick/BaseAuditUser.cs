namespace Selsania.Flux.Core.Systems.Audit.Quick
{
    /// <summary>
    /// Handles all the basic for a user for an audit detail.
    /// </summary>
    public class BaseAuditUser
    {
        /// <summary>
        /// Unique Identifier for a user
        /// </summary>
        public int UserID
        {
            // There is no setter; only derived classes can change _UserID, which stays 0 until
            // they assign it.
            get
            {
                return _UserID;
            }
        }

        /// <summary>
        /// User title name
        /// </summary>
        public string UserName
        {
            // Reads "Unknown user" unless a derived class assigns _UserName.
            get
            {
                return _UserName;
            }
        }
 
        /// <summary>
        /// Unique Identifier for a user
        /// </summary>
        protected int _UserID = 0;
        /// <summary>
        /// User title name
        /// </summary>
        protected string _UserName = "Unknown user";
	}

}
