/*
 * Looks up, saves, deletes and regroups administration user records through stored procedures,
 * building an AdministrationUser from each result row. Each database call pairs the inherited
 * EstablishConnection with ReleaseConnection, so a manager built on an existing connection or
 * transaction can join a larger unit of work. The credential lookup and SetPassword both turn the
 * password into a SHA1 hash through FormsAuthentication, and only that hash is sent to the
 * database. Save writes profile fields only, so a password is stored with SetPassword once the
 * user has an id.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.Registry;
using System.Web.Security;

namespace Selsania.Flux.Core.Systems.Security
{
    public class AdministrationUsers : BaseManager
    {
        public AdministrationUsers()
            : base()
        { }

        public AdministrationUsers(SqlConnection CurrentConnection)
            : base(CurrentConnection)
        { }

        public AdministrationUsers(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction)
            : base(CurrentConnection, CurrentTransaction)
        { }

        /// <summary>
        /// Sorts by PK_ID in ascending order, through the overloads below.
        /// </summary>
        public AdministrationUser[] GetAllUsers()
        {
            return GetAllUsers(AdministrationUsersSortOrder.PK_ID);
        }

        public AdministrationUser[] GetAllUsers(AdministrationUsersSortOrder order)
        {
            return GetAllUsers(order, DataSortDirection.ASCENDING);
        }

        /// <summary>
        /// The sort order is sent as the enum member's name, so AdministrationUsersSortOrder.PK_ID
        /// becomes the string "PK_ID", while the direction is sent as an integer. Renaming an enum
        /// member changes the text the procedure receives.
        /// </summary>
        public AdministrationUser[] GetAllUsers(AdministrationUsersSortOrder order, DataSortDirection direction)
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreAdminUserGetAll");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@SortExpression", SqlDbType.NVarChar, 50, order.ToString()));
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@SortDirection", SqlDbType.Int, 4, (int)direction));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            List<AdministrationUser> users = new List<AdministrationUser>();
            
            foreach (DataRow dr in ResultSet.Rows)
                users.Add(new AdministrationUser(dr));           

            return users.ToArray();
        }

        /// <summary>
        /// Returns the users the procedure links to GroupID. A group with no members, or an unknown
        /// group, gives an empty array.
        /// </summary>
        public AdministrationUser[] GetAllUsersInGroup(int GroupID)
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreAdminUserGetAllInGroup");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, GroupID));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            List<AdministrationUser> users = new List<AdministrationUser>();

            foreach (DataRow dr in ResultSet.Rows)
                users.Add(new AdministrationUser(dr));

            return users.ToArray();
        }

        /// <summary>
        /// Null when no row matches. If several rows match, only the first is used.
        /// </summary>
        public AdministrationUser GetUserByID(int ID)
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreAdminUserGetByID");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            if (ResultSet == null)
                return null;

            if (ResultSet.Rows.Count < 1)
                return null;

            return new AdministrationUser(ResultSet.Rows[0]);
        }

        public AdministrationUser GetUserByEmail(string EmailAddress)
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreAdminUserGetByEmail");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@email", SqlDbType.NVarChar, 300, EmailAddress));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            if (ResultSet == null)
                return null;

            if (ResultSet.Rows.Count < 1)
                return null;

            return new AdministrationUser(ResultSet.Rows[0]);
        }

        public AdministrationUser GetUserByNTName(string NTName)
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreAdminUserGetByNT");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@NTName", SqlDbType.NVarChar, 200, NTName));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            if (ResultSet == null)
                return null;

            if (ResultSet.Rows.Count < 1)
                return null;

            return new AdministrationUser(ResultSet.Rows[0]);
        }

        public AdministrationUser GetUserByFormCredentials(string email, string password)
        {
            string pHash = FormsAuthentication.HashPasswordForStoringInConfigFile(password, "sha1");
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreAdminUserGetByFormCredentials");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@email", SqlDbType.NVarChar, 300, email));
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@phash", SqlDbType.NVarChar, 40, pHash));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            if (ResultSet == null)
                return null;

            if (ResultSet.Rows.Count < 1)
                return null;

            return new AdministrationUser(ResultSet.Rows[0]);
        }

        public int Save(AdministrationUser User)
        {
            EstablishConnection();
            SqlCommand DataCommand = CreateSqlCommand("coreAdminUserSave");
            SqlParameter idParam = SQLUtility.ParameterInOut("@PK_ID", SqlDbType.Int, 4, User.PK_ID);
            try
            {
                DataCommand.Parameters.Add(idParam);
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@EmailAddress", SqlDbType.NVarChar, 300, User.EMailAddress));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@NT_Username", SqlDbType.NVarChar, 200, User.NT_Username));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@RealName", SqlDbType.NVarChar, 200, User.RealName));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@IsSuperUser", SqlDbType.Bit, 1, User.IsSuperUser));
                DataCommand.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }

            // Output parameter values can be read only after the command has executed.
            if (User.PK_ID == -1)
                User.PK_ID = (int)idParam.Value;

            return User.PK_ID;
        }

        /// <summary>
        /// Stores the SHA1 hash of PlainTextPassword for an existing user. It has to use the same
        /// algorithm as GetUserByFormCredentials, or logins stop matching. For -1 it returns false
        /// without a database call. Otherwise it returns true whether or not a row was updated.
        /// </summary>
        public bool SetPassword(int PK_ID, string PlainTextPassword)
        {
            if (PK_ID == -1)
                return false;

            string pHash = FormsAuthentication.HashPasswordForStoringInConfigFile(PlainTextPassword, "sha1");

            EstablishConnection();
            try
            {
                SqlCommand DataCommand = CreateSqlCommand("coreAdminUserSetPassword");
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, PK_ID));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@phash", SqlDbType.NVarChar, 40, pHash));
                DataCommand.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }

            return true;
        }

        /// <summary>
        /// For -1 this returns false without a database call. Other ids return true without
        /// checking that a row was removed.
        /// </summary>
        public bool DeleteByID(int PK_ID)
        {
            if (PK_ID == -1)
                return false;

            EstablishConnection();
            try
            {
                SqlCommand DataCommand = CreateSqlCommand("coreAdminUserDeleteByID");
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, PK_ID));
                DataCommand.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }

            return true;
        }

        /// <summary>
        /// Replaces the user's group memberships inside one transaction: existing memberships are
        /// cleared, then one add call runs for each entry in groupIDs. An empty array leaves the
        /// user in no groups. Duplicate ids cause repeated add calls, and the procedure decides
        /// their outcome. Any failure, including a null array throwing in the foreach, rolls back
        /// both steps, so the previous memberships stay.
        /// </summary>
        public void SetGroups(int PK_ID, int[] groupIDs)
        {
            SqlCommand DataCommand;

            try
            {
                EstablishConnection();
                BeginTransaction();

                //Step 1, delete existing groups
                DataCommand = CreateSqlCommand("coreAdminUserClearGroups");
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@userid", SqlDbType.Int, 4, PK_ID));
                DataCommand.ExecuteNonQuery();

                //Step 2, add in new groups
                foreach (int groupID in groupIDs)
                {
                    DataCommand = CreateSqlCommand("coreAdminUserAddGroup");
                    DataCommand.Parameters.Add(SQLUtility.ParameterIn("@userid", SqlDbType.Int, 4, PK_ID));
                    DataCommand.Parameters.Add(SQLUtility.ParameterIn("@groupid", SqlDbType.Int, 4, groupID));
                    DataCommand.ExecuteNonQuery();
                }

                // On success the transaction is committed before the connection is released. On
                // failure the catch block does both steps instead.
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
            }
            catch (Exception ex)
            {
                // Rollback and release each have their own guard, so an error in either one cannot
                // replace the original exception. That exception is rethrown after both attempts.
                try { EndTransaction(EndTransactionMode.ROLLBACK); }
                catch { }
                try { ReleaseConnection(); }
                catch { }
                throw ex;
            }
        }
    }
}
