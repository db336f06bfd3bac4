namespace Ralbevio.LannoRex.Sketch
{
	/// <summary>
	/// Outcome of a network activation (ProductActivator.NetworkActivate), from the server's status.
	/// </summary>
	public enum ActivationStatus
	{
		/// <summary>Not determined yet.</summary>
		Unknown,
		/// <summary>Activated and the stored activation verified.</summary>
		Success,
		/// <summary>The server gave an unknown status or the activation did not verify.</summary>
		Error,
		/// <summary>The server refused the licence key.</summary>
		InvalidLicense,
		/// <summary>The licence key does not cover this version.</summary>
		InvalidVersion
	}
}
