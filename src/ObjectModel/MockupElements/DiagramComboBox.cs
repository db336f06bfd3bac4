/*
 * A combo box element with auto-size, background and border colours and a drop-down flag, each
 * changed through ChangeProperty. It reports AllowVerticalSizing as false, and SaveCore and
 * LoadCore append its four values after the base element's data under matching keys.
 */
using System.Linq;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
	public class DiagramComboBox : DiagramUIElement, IBackgroundColorItem, IBorderColorItem, ICanEnableItem, IAutoSizeItem
	{
		#region vars
		private bool mAutoSize;
		private Color mBackgroundColor;
		private Color mBorderColor;
		private bool mShowDropDown;
		#endregion

		#region constructors
		internal DiagramComboBox() 
			: base() { }
		/// <summary>
		/// The colours are written to the fields and the alignment through its property;
		/// ShowDropDown and AutoSize start false.
		/// </summary>
		internal DiagramComboBox(DiagramInfo diagramInfo, bool isNew) 
			: base(diagramInfo, isNew)
		{
			mBorderColor = DefaultBorderColor;
			mBackgroundColor = DefaultBackgroundColor;
			ContentAlignment = System.Drawing.ContentAlignment.MiddleLeft;
		}
		public DiagramComboBox(DiagramInfo diagramInfo) : this(diagramInfo, true) { } 
		#endregion

		#region properties
		[Styling(StylingTypes.AutomaticStyling)]
		public bool AutoSize
		{
			get { return mAutoSize; }
			set { ChangeProperty("AutoSize", ref mAutoSize, value); }
		}
		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
			set { ChangeProperty("BackgroundColor", ref mBackgroundColor, value); }
		}
		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get { return mBorderColor; }
			set { ChangeProperty("BorderColor", ref mBorderColor, value); }
		}
		/// <summary>
		/// Unlike AutoSize, which carries AutomaticStyling, this flag is tagged for all styling
		/// types, like the colours.
		/// </summary>
		[Styling(StylingTypes.All)]
		public bool ShowDropDown
		{
			get { return mShowDropDown; }
			set { ChangeProperty("ShowDropDown", ref mShowDropDown, value); }
		}
		/// <summary>
		/// Returns false for every instance, so vertical sizing is never allowed for a combo box.
		/// </summary>
		public override bool AllowVerticalSizing
		{
			get { return false; }
		} 
		#endregion

		#region xml methods
		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore(context);

			context.WriteData("AutoSize", mAutoSize);
			context.WriteData("BackgroundColor", ColorHelper.ToXmlString(mBackgroundColor));
			context.WriteData("BorderColor", ColorHelper.ToXmlString(mBorderColor));
			context.WriteData("ShowDropDown", mShowDropDown);
		}
		/// <summary>
		/// The keys must stay identical to those in SaveCore for each value to round-trip.
		/// </summary>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore(context);

			AutoSize = context.ReadBoolean("AutoSize");
			BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			ShowDropDown = context.ReadBoolean("ShowDropDown");
		}
		#endregion
	}
}
