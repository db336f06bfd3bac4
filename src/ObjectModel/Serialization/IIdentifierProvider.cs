/*
 * Identity interfaces of the DNA framework: a source of new identifiers per identifier type, an
 * object that has an identifier, and an object whose identifier is assigned later.
 */
using System;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.Serialization
{
	/// <summary>
	/// Hands out new identifier values, one sequence per identifier type.
	/// </summary>
	internal interface IIdentifierProvider
	{
		/// <summary>
		/// Returns a new identifier value for the type.
		/// </summary>
		long NewId(string idType);
	}

	/// <summary>
	/// An object identified by a numeric identifier.
	/// </summary>
	public interface IIdentifiedObject
	{
		/// <summary>
		/// The object's identifier value.
		/// </summary>
		long Id { get; }
	}

	/// <summary>
	/// An object whose identifier becomes valid once it is assigned.
	/// </summary>
	internal interface IAssignedIdentity
	{
		/// <summary>
		/// Tells whether the identifier has been assigned.
		/// </summary>
		bool HasValidId { get; }

		/// <summary>
		/// Raised when the identifier is assigned.
		/// </summary>
		event EventHandler IdAssigned;
	}
}
