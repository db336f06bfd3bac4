/*
 * Models a progress bar placed on a mockup diagram. It holds a numeric Value plus background,
 * border and secondary colours, and stores them in the diagram document. Every property setter
 * goes through the inherited ChangeProperty helper with the property's name, while the constructor
 * writes fields directly. SaveCore and LoadCore each call the base first and then write or read
 * the same four keys, so the two methods must be kept in step.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Color = System.Windows.Media.Color;

namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    /// <summary>
	/// A progress bar
	/// </summary>
	public class DiagramProgressBar: DiagramUIElement, IBackgroundColorItem, IBorderColorItem, IValueItem, ISecondaryColorItem
	{
		// Variables
		private Color mBackgroundColor;
		private Color mBorderColor;
        // End Variables
		private double mValue;
        private Color mSecondaryColor;

        #region Constructor

        /// <summary>
        /// Leaves every field at its type default: each colour has all ARGB channels zero and Value
        /// is 0.
        /// </summary>
        internal DiagramProgressBar()
        {
        }
        /// <summary>
        /// New bars take the shared colour defaults from DiagramUIElement; Value is not set here
        /// and stays 0.
        /// </summary>
        internal DiagramProgressBar(DiagramInfo diagramInfo,bool isNew):base(diagramInfo,isNew)
        {
			// Init
			this.mBorderColor = DiagramUIElement.DefaultBorderColor;
			this.mBackgroundColor = DiagramUIElement.DefaultBackgroundColor;
            this.mSecondaryColor = DiagramUIElement.DefaultSecondaryColor;
		}
        /// <summary>
        /// Creates a new instance of the DiagramProgressBar class
		/// </summary>
		public DiagramProgressBar(DiagramInfo diagramInfo):this(diagramInfo,true)
		{

		}

        #endregion
		#region Public Diagram Methods

		#region Public properties

		
		#region Value
		/// <summary>
		/// Value of the Progress Bar
		/// </summary>
		public double Value
		{
			get
			{
				return mValue;
			}
			set
			{
				// No range check is made here, so any double, including negative numbers and NaN,
				// is passed to ChangeProperty unchanged.
				this.ChangeProperty<double>("Value",ref this.mValue,value);
			}
		}
		#endregion

		#endregion
		#region IBackgroundColorItem Members

		/// <summary>
		/// Color of the progress area of the bar.
		/// </summary>
		[Styling(StylingTypes.All)]
		public Color BackgroundColor
		{
			get
			{
				return this.mBackgroundColor;
			}
			set
			{
				this.ChangeProperty<Color>("BackgroundColor",ref this.mBackgroundColor,value);
			}
		}

		#endregion
		#region IBorderColorItem Members
		
		/// <summary>
		/// Border color of the bar
		/// </summary>
		[Styling(StylingTypes.All)]
		public Color BorderColor
		{
			get
			{
				return this.mBorderColor;
			}
			set
			{
				this.ChangeProperty<Color>("BorderColor",ref this.mBorderColor,value);
			}
		}


		#endregion
		#region ISecondaryColorItem Members

        [Styling(StylingTypes.All)]
        public Color SecondaryColor
		{
			get
			{
				return this.mSecondaryColor;
			}
			set
			{
				this.ChangeProperty<Color>("SecondaryColor",ref this.mSecondaryColor,value);
			}
		}

		#endregion
		#endregion

		#region Serialization

		/// <summary>
		/// Called when saving this diagram item.
		/// </summary>
		/// <param name="context"></param>
		internal override void SaveCore(IDnaSerializationContext context)
		{
			// Base
			base.SaveCore(context);
			// Self
			context.WriteData("BackgroundColor",ColorHelper.ToXmlString(this.mBackgroundColor));
			// Colours are stored as strings from ColorHelper.ToXmlString, and LoadCore turns them
			// back with ColorHelper.FromXmlString, so the key names here must match those read
			// there.
			context.WriteData("BorderColor",ColorHelper.ToXmlString(this.mBorderColor));
			context.WriteData("Value",this.mValue);
            context.WriteData("SecondaryColor", ColorHelper.ToXmlString(this.mSecondaryColor));
		}



		/// <summary>
		/// Called when loading this diagram item.
		/// </summary>
		/// <param name="context"></param>
		internal override void LoadCore(IDnaDeserializationContext context)
		{
			// Base
			base.LoadCore(context);
			// Self
			this.BackgroundColor = ColorHelper.FromXmlString(context.ReadString("BackgroundColor"));
			this.BorderColor = ColorHelper.FromXmlString(context.ReadString("BorderColor"));
			// Loading goes through the public setters rather than the fields, so each restored
			// value takes the same ChangeProperty path as an edit.
			this.Value =context.ReadDouble("Value");
            this.SecondaryColor = ColorHelper.FromXmlString(context.ReadString("SecondaryColor"));
		}
		#endregion
	}

}
