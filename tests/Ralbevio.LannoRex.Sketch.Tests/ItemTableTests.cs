using System.ComponentModel;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// A diagram's item table finds its elements by Id, also after redo wrote an Id without notice.
	/// </summary>
	public class ItemTableTests
	{
		[Fact]
		public void LookupFindsAnElementWhoseIdChangedWithoutNotice()
		{
			IndexingObservableCollectionTable<Element> table = new IndexingObservableCollectionTable<Element>(true);
			Element element = new Element();
			table.Add(element);

			// Redo of a new item re-adds it with Id 0, then writes its assigned Id straight into the field.
			element.Id = 7;

			Element found;
			Assert.True(table.TryGetById(7, out found));
			Assert.Same(element, found);
			Assert.False(table.ContainsId(0));
		}

		/// <summary>
		/// An element that raises no PropertyChanged when its Id changes.
		/// </summary>
		public class Element : IIdentifiedObject, INotifyPropertyChanged
		{
			public long Id { get; set; }

			public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
		}
	}
}
