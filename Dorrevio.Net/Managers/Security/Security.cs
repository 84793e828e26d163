namespace Dorrevio.Net.Managers.Security
{
	/// <summary>
	/// Nothing of this namespace is called yet; a namespace without a type is not compiled into the
	/// library, and the service imports it.
	/// </summary>
	internal static class SecurityNamespace
	{
	}
}
