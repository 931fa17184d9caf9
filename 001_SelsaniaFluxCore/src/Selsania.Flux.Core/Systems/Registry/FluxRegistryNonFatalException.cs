using System;

namespace Selsania.Flux.Core.Systems.Registry
{
    /// <summary>
    /// An exception that will not stop the execution of a query if it's handled.
    /// </summary>
    public class FluxRegistryNonFatalException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception. Only the type marks the error as non-fatal.
        /// </summary>
        public FluxRegistryNonFatalException() 
        { }

    }
}
