/*
 * Event data for mapping one identifier read from a DNA document to the identifier to use.
 */
using System;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.Serialization
{
	/// <summary>
	/// Carries the identifier read from the document; a handler sets NewId and Handled.
	/// </summary>
	internal class MappingIdEventArgs : EventArgs
	{
		private IdPair mOriginalIdPair;

		/// <summary>
		/// Creates the event data for an identifier read from the document.
		/// </summary>
		public MappingIdEventArgs(IdPair originalIdPair)
		{
			mOriginalIdPair = originalIdPair;
		}

		/// <summary>
		/// The identifier as written in the document.
		/// </summary>
		public IdPair OriginalIdPair
		{
			get { return mOriginalIdPair; }
		}

		/// <summary>
		/// The identifier value to use instead; taken only when Handled is set.
		/// </summary>
		public long NewId { get; set; }

		/// <summary>
		/// Set by the handler that supplied NewId.
		/// </summary>
		public bool Handled { get; set; }
	}
}
