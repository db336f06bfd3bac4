/*
 * Represents a group: it reports IsGroup and holds the ids of its member items, which
 * DiagramFragment walks recursively when copying. Groups carry no text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public class DiagramGroup : DiagramItem
	{
		private const char Separator = ',';

		/// <summary>
		/// Starts as an empty observable list in both constructors; members are referenced by id,
		/// not by object.
		/// </summary>
		private IList<long> mSubitemIds;

		#region Constructors

		internal DiagramGroup()
		{
			mSubitemIds = new ObservableCollection<long>();
		}

		internal DiagramGroup(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			mSubitemIds = new ObservableCollection<long>();
		}

		public DiagramGroup(DiagramInfo diagramInfo)
			: this(diagramInfo, true)
		{
		}

		#endregion

		#region Overriden Public Properties

		public override bool IsGroup
		{
			get
			{
				return true;
			}
		}

		public override IList<long> SubitemIds
		{
			get
			{
				return mSubitemIds;
			}
			set
			{
				ChangeProperty("SubitemIds", ref mSubitemIds, value);
			}
        }

        public override TextSupportModes TextSupport
        {
            get
            {
                return TextSupportModes.None;
            }
        }
        #endregion
    }
}
