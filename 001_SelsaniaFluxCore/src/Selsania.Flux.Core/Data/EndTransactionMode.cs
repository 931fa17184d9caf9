namespace Selsania.Flux.Core.Data {
	/// <summary>
	/// How BaseManager.EndTransaction finishes the transaction it started
	/// </summary>
	public enum EndTransactionMode {
		/// <summary>
		/// A ROLLBACK at any nested level makes the outermost end roll back, even when that end
		/// asks for COMMIT.
		/// </summary>
		COMMIT,
		ROLLBACK
	}
}
