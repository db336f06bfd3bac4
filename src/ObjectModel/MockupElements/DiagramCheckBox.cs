/*
 * A check box that adds a secondary colour to the base button state and limits content alignment
 * to four positions.
 */
using System.Linq;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramCheckBox : DiagramButtonBase, ISecondaryColorItem
	{
		#region vars
		private Color mSecondaryColor;
		#endregion

		#region constructors
		internal DiagramCheckBox()
			: base() { }
		/// <summary>
		/// MiddleLeft is one of the four positions allowed by SupportedContentAlignments, so the
		/// default placement is always a valid choice.
		/// </summary>
		internal DiagramCheckBox(DiagramInfo diagramInfo, bool isNew) 
			: base(diagramInfo, isNew)
		{
			ContentAlignment = System.Drawing.ContentAlignment.MiddleLeft;
			BackgroundColor = DefaultBackgroundColor;
			mSecondaryColor = DefaultSecondaryColor;
		}
		public DiagramCheckBox(DiagramInfo diagramInfo) : this(diagramInfo, true) { } 
		#endregion

		#region properties
		[Styling(StylingTypes.All)]
		public Color SecondaryColor
		{
			get { return mSecondaryColor; }
			set { ChangeProperty("SecondaryColor", ref mSecondaryColor, value); }
		}
		public override System.Drawing.ContentAlignment SupportedContentAlignments
		{
			get
			{
				// The flags combine with bitwise OR; a value outside this set, such as TopLeft, is
				// not among the offered alignments.
				return System.Drawing.ContentAlignment.TopCenter |
					System.Drawing.ContentAlignment.MiddleLeft |
					System.Drawing.ContentAlignment.MiddleRight |
					System.Drawing.ContentAlignment.BottomCenter;
			}
		}
		#endregion

		#region xml methods
		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("SecondaryColor", ColorHelper.ToXmlString(mSecondaryColor));
		}
		/// <summary>
		/// Only the secondary colour is read here; the base has already restored the check state,
		/// auto-size and the other colours.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		} 
		#endregion
	}
}
