namespace Selsania.Flux.Core.Services.Errors
{
	/// <summary>
	/// Errors that refuse a request; each value is the HTTP status code sent
	/// </summary>
	public enum StandardError
	{
		NOT_AUTHORISED = 403
	}
}
