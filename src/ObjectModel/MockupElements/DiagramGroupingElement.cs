/*
 * A diagram element that reports itself as a group and keeps the ids of its member items in an
 * observable list. Every constructor creates that list empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramGroupingElement : DiagramUIElement
	{
		internal DiagramGroupingElement()
		{
			mSubitemIds = new ObservableCollection<long>();
		}

		internal DiagramGroupingElement(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			mSubitemIds = new ObservableCollection<long>();
		}

		public DiagramGroupingElement(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{ }

		public override bool IsGroup
		{
			get { return true; }
		}

		/// <summary>
		/// Holds plain long ids with no type tag; the setter replaces the whole list rather than
		/// its contents.
		/// </summary>
		IList<long> mSubitemIds;
		public override IList<long> SubitemIds
		{
			get { return mSubitemIds; }
			set { ChangeProperty("SubitemIds", ref mSubitemIds, value); }
		}

	}
}
