using System;

namespace Selsania.Flux.Core.Services.FluxClient
{
    public static class ClientHelper
    {
        /// <summary>
        /// GetFluxClientFile returns the path and filename to the
        /// flux client resource specified, within the versioned
        /// flux_client folder.
        /// <param name="PathFile">Path and Filename in the
        /// flux_client to work with</param>
        /// </summary>
        public static string GetFluxClientFile(string PathFile)
        {
            // A leading slash or backslash is kept as given so no extra separator is added;
            // "/a.css" gives "/flux_client/1.0.0/a.css". A null PathFile throws here.
            if ((PathFile.StartsWith("/")) || (PathFile.StartsWith("\\")))
                return string.Format("/flux_client/1.0.0{0}", PathFile);
            return string.Format("/flux_client/1.0.0/{0}", PathFile);
        }

    }
}
