namespace Selsania.Flux.Core.Systems.Registry
{
	/// <summary>
	/// Root a FluxRegistry branch starts from: the whole registry, or the signed-in user's own node.
	/// </summary>
	public enum FluxRegistryRoot
	{
		ABSOLUTEROOT,
		/// <summary>
		/// Prefixes the branch with "/Users/{user id}" and needs an administration session.
		/// </summary>
		CURRENT_USER
	}
}
