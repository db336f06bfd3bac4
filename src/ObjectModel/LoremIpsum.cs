/*
 * Defines a diagram element that starts out filled with placeholder Latin text, aligned top-left.
 * It adds an AutoSize flag, which it saves and loads after the base element's data.
 */
using System.Windows;
using System.Drawing;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public class LoremIpsum : MockupElements.DiagramUIElement, IAutoSizeItem, ICanEnableItem
	{
		/// <summary>
		/// Leaves Text and ContentAlignment unset; only the constructor that takes a diagram fills
		/// them in.
		/// </summary>
		internal LoremIpsum() { }
		internal LoremIpsum(DiagramInfo diagramInfo, bool isNew)
			: base(diagramInfo, isNew)
		{
			this.Text = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";			
			ContentAlignment = ContentAlignment.TopLeft;
		}
		public LoremIpsum(DiagramInfo diagramInfo) : this (diagramInfo, true)
		{}
		
		#region Properties
		bool mAutoSize;
		[Styling(StylingTypes.AutomaticStyling)]
		public bool AutoSize
		{
			get { return mAutoSize; }
			set { ChangeProperty("AutoSize", ref mAutoSize, value); }
		}
		#endregion // Properties

		#region Serialization

		/// <summary>
		/// Base data is written first, then AutoSize under the same key that LoadCore reads back.
		/// </summary>
		internal override void SaveCore(IDnaSerializationContext context)
		{
			base.SaveCore (context);
			context.WriteData("AutoSize", mAutoSize);
		}

		internal override void LoadCore(IDnaDeserializationContext context)
		{
			base.LoadCore (context);
			AutoSize = context.ReadBoolean("AutoSize");
		}
	
		#endregion //Serialization
	}
}
