/*
 * Runs the coreCmsLiveGetByID stored procedure on the MainDSN connection and turns the first
 * returned row into a ContentObject, giving null when the procedure returns no rows.
 */
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services.Configuration;

namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// Lookups of live content: the published version of a node within its embargo dates.
    /// </summary>
    public static class ContentQuery
    {
        public static ContentObject GetByID(int ContentID)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(FluxConfig.MainDSN))
            {
                SqlDataAdapter da = new SqlDataAdapter("coreCmsLiveGetByID", conn);
                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ContentID));
                // Fill opens and closes the connection itself, and the using disposes it even if
                // the procedure fails.
                da.Fill(dt);
            }
            if (dt.Rows.Count < 1)
                return null;
            return new ContentObject(dt.Rows[0]);
        }
    }
}
