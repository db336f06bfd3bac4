/*
 * The piece of MockupSet that holds its list of diagrams (pages).
 */
using System.Collections.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	partial class MockupSet
	{
		/// <summary>
		/// The set's diagrams in page order; created once by the constructor.
		/// </summary>
		private ObservableCollection<DiagramInfo> mDiagrams;
	}
}
