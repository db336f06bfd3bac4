namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Kind of licence LicenseUtility holds; None also stands for a refused (invalid) key.
	/// </summary>
	internal enum LicenseType
	{
		/// <summary>No valid licence key.</summary>
		None,
		/// <summary>A full licence key.</summary>
		Full
	}
}
