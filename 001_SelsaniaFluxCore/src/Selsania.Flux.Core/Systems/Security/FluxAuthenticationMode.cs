namespace Selsania.Flux.Core.Systems.Security
{
	/// <summary>
	/// How administration users sign in (Flux.Config key Authentication)
	/// </summary>
	public enum FluxAuthenticationMode
	{
		FORMS,
		WINDOWS
	}
}
