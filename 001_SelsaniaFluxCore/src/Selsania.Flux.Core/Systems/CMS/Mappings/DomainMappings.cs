using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.CMS.Mappings
{
    /// <summary>
    /// This class manages the domain mappings.
    /// </summary>
    public class DomainMappings : BaseManager
    {
        /// <summary>
        /// Creates a new manager.
        /// </summary>
        public DomainMappings() : base() { }
        /// <summary>
        /// Creates a new manager.
        /// </summary>
        /// <param name="CurrentConnection"></param>
        public DomainMappings(SqlConnection CurrentConnection) : base(CurrentConnection) { }
        /// <summary>
        /// Creates a new manager.
        /// </summary>
        /// <param name="CurrentConnection"></param>
        /// <param name="CurrentTransaction"></param>
        public DomainMappings(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction) : base(CurrentConnection, CurrentTransaction) { }
        
        /// <summary>
        /// Gets all the mappings.
        /// </summary>
        /// <returns></returns>
        public DomainMapping[] GetAll()
        {
            // Rows are turned into objects only after the connection is released, so the
            // connection is held just for the fill. No rows gives an empty array, not null.
            List<DomainMapping> mappings = new List<DomainMapping>();
            DataTable dtble = new DataTable();
            this.EstablishConnection();
            try
            {
                SqlDataAdapter sqldta = this.CreateDataAdapter("coreCMSMapGetAll");
                sqldta.Fill(dtble);
            }
            finally
            {
                this.ReleaseConnection();
            }
            foreach (DataRow drow in dtble.Rows)
            {
                mappings.Add(new DomainMapping(drow));
            }
            return mappings.ToArray();
        }

        /// <summary>
        /// Gets the domain mapping by the supplied ID.
        /// </summary>
        /// <param name="ID">the database PK_ID</param>
        /// <returns></returns>
        public DomainMapping GetByID(int ID)
        {
            DataTable dtble = new DataTable();
            this.EstablishConnection();
            try
            {
                SqlDataAdapter sqldta = this.CreateDataAdapter("coreCMSMapGetByID");
                sqldta.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
                sqldta.Fill(dtble);
            }
            finally
            {
                this.ReleaseConnection();
            }
            if (dtble == null) return null;
            // No matching row returns null rather than throwing. If several rows come back, only
            // the first is used.
            if (dtble.Rows.Count < 1) return null;
            return new DomainMapping(dtble.Rows[0]);
        }

        /// <summary>
        /// Gets the domain mapping with the supplied domain.
        /// </summary>
        /// <param name="Domain">the domain in the mapping</param>
        /// <returns></returns>
        public DomainMapping GetByDomain(string Domain)
        {
            DataTable dtble = new DataTable();
            this.EstablishConnection();
            try
            {
                SqlDataAdapter sqldta = this.CreateDataAdapter("coreCMSMapGetByDomain");
                sqldta.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@Domain", SqlDbType.NVarChar, 500, Domain));
                sqldta.Fill(dtble);
            }
            finally
            {
                this.ReleaseConnection();
            }
            if (dtble == null) return null;
            // An unknown domain returns null. If the procedure returns more than one row, only the
            // first is used.
            if (dtble.Rows.Count < 1) return null;
            return new DomainMapping(dtble.Rows[0]);
        }

        /// <summary>
        /// Save the domain mapping.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public int Save(DomainMapping map)
        {
            this.EstablishConnection();
            SqlCommand cmd = this.CreateSqlCommand("coreCMSMapSave");
            // Created outside the try block so its Value can still be read after the connection is
            // released. It carries the current PK_ID in and the procedure's value out.
            SqlParameter pkidp = SQLUtility.ParameterInOut("@id", SqlDbType.Int, 4, map.PK_ID);
            try
            {
                cmd.Parameters.Add(pkidp);
                cmd.Parameters.Add(SQLUtility.ParameterIn("@Domain", SqlDbType.NVarChar, 500, map.Domain));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@FK_Homepage", SqlDbType.Int, 4, map.FK_Homepage));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@FK_Rootpage", SqlDbType.Int, 4, map.FK_Rootpage));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.ReleaseConnection();
            }
            // Only an unsaved map (PK_ID of -1) takes the id returned through @id, and the map
            // passed in is updated in place. A map that is already saved keeps its own id whatever
            // the parameter holds.
            if (map.PK_ID == -1) map.PK_ID = (int)pkidp.Value;
            return map.PK_ID;
        }

        /// <summary>
        /// Delete the domain mapping defined by the supplied PK_ID value.
        /// </summary>
        /// <param name="ID"></param>
        public void DeleteByID(int ID)
        {
            this.EstablishConnection();
            try
            {
                SqlCommand cmd = this.CreateSqlCommand("coreCMSMapDelete");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
                // Nothing here checks how many rows were affected, so deleting an ID that does not
                // exist completes silently.
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.ReleaseConnection();
            }
        }
    }
}
