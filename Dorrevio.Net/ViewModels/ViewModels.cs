namespace Dorrevio.Net.ViewModels
{
	/// <summary>
	/// Nothing of this namespace is called yet; a namespace without a type is not compiled into the
	/// library, and CloudBackup imports it.
	/// </summary>
	internal static class ViewModelsNamespace
	{
	}
}
