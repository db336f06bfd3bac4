/*
 * A connector between two diagram items, identified by item ids and optional port names. It
 * carries a point list, arrowheads and arrow directions, a text label with font settings, and a
 * stroke style. Each line gets a "DGL" id from the owning diagram's id provider. That happens in
 * the constructor, or later in AssignDiagram for a line created without a diagram, and a change
 * notification reports the new id. SaveCore writes every property under a fixed key. LoadCore
 * reads them back and maps the line's own id and its end-item ids through the diagram's id
 * provider.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	public class DiagramLine : ModelObject, IIdentifiedObject, IAssignedIdentity
	{
		/// <summary>
		/// Owning diagram. It stays null for lines made with the parameterless constructor until
		/// AssignDiagram sets it, and HasValidId reports whether it is set.
		/// </summary>
		DiagramInfo mDiagramInfo;

		/// <summary>
		/// Leaves every field at its default, so Opacity, Thickness and FontSize are zero and Id is
		/// 0 until AssignDiagram or LoadCore sets them.
		/// </summary>
		internal DiagramLine() { }
		internal DiagramLine(DiagramInfo diagramInfo, bool isNew)
		{
			if (diagramInfo == null)
				throw new ArgumentNullException("diagramInfo");
			mDiagramInfo = diagramInfo;

			// When isNew is false the id stays 0 here and only changes later through
			// AssignDiagram, LoadCore or an undone Id change.
			if (isNew)
				mId = diagramInfo.IdProvider.NewId(this.IdType);
			mOpacity = 1.0;
			mColor = DefaultColor;
			mThickness = 1.0;
			mStyle = LineStyle.Solid;
			mTextColor = DefaultTextColor;
			mFontFamily = "Comic Sans MS";
			mFontSize = 12.0;
			mToArrowhead = Arrowhead.SolidTriangle;
			mCurve = 10.0;
		}
		public DiagramLine(DiagramInfo diagramInfo)
			: this(diagramInfo, true) { }

		#region Dna Properties

		#region Ids

		long mId;
		public long Id { get { return mId; } }
		public string IdType { get { return "DGL"; } }
		/// <summary>
		/// Builds a new pair on each call from the fixed "DGL" tag and the current id.
		/// </summary>
		public IdPair IdPair { get { return new IdPair(IdType, Id); } }
		
		/// <summary>
		/// Id of the item at the start of the line. LoadCore maps it with the "DGI" tag, so it
		/// refers to a diagram item, not to another line.
		/// </summary>
		long mFromItemId;
		public long FromItemId
		{
			get { return mFromItemId; }
			set { ChangeProperty("FromItemId", ref mFromItemId, value); }
		}

		long mToItemId;
		public long ToItemId
		{
			get { return mToItemId; }
			set { ChangeProperty("ToItemId", ref mToItemId, value); }
		}

		string mFromItemPort;
		public string FromItemPort
		{
			get { return mFromItemPort; }
			set { ChangeProperty("FromItemPort", ref mFromItemPort, value); }
		}

		string mToItemPort;
		public string ToItemPort
		{
			get { return mToItemPort; }
			set { ChangeProperty("ToItemPort", ref mToItemPort, value); }
		}

		#endregion //Ids

		#region Geometry

		/// <summary>
		/// May be null; SaveCore then writes an empty point list in its place.
		/// </summary>
		PointList mPoints;
		public PointList Points
		{
			get { return mPoints; }
			set { ChangeProperty("Points", ref mPoints, value); }
		}

		#endregion //Geometry

		Arrowhead mFromArrowhead;
		[Styling(StylingTypes.All)]
		public Arrowhead FromArrowhead
		{
			get { return mFromArrowhead; }
			set { ChangeProperty("FromArrowhead", ref mFromArrowhead, value); }
		}

		Arrowhead mToArrowhead;
		[Styling(StylingTypes.All)]
		public Arrowhead ToArrowhead
		{
			get { return mToArrowhead; }
			set { ChangeProperty("ToArrowhead", ref mToArrowhead, value); }
		}

		ArrowDirection mFromArrowDirection;
		[Styling(StylingTypes.All)]
		public ArrowDirection FromArrowDirection
		{
			get { return mFromArrowDirection; }
			set { ChangeProperty("FromArrowDirection", ref mFromArrowDirection, value); }
		}

		ArrowDirection mToArrowDirection;
		[Styling(StylingTypes.All)]
		public ArrowDirection ToArrowDirection
		{
			get { return mToArrowDirection; }
			set { ChangeProperty("ToArrowDirection", ref mToArrowDirection, value); }
		}

		#region Text

		string mText;
		public string Text
		{
			get { return mText; }
			set { ChangeProperty("Text", ref mText, value); }
		}

		string mFontFamily;
		[Styling(StylingTypes.All)]
		public string FontFamily
		{
			get { return mFontFamily; }
			set { ChangeProperty("FontFamily", ref mFontFamily, value); }
		}

		double mFontSize;
		[Styling(StylingTypes.All)]
		public double FontSize
		{
			get { return mFontSize; }
			set { ChangeProperty("FontSize", ref mFontSize, value); }
		}

		FontStyles mFontStyles;
		[Styling(StylingTypes.All)]
		public FontStyles FontStyles
		{
			get	{ return mFontStyles; }
			set	{ ChangeProperty("FontStyles", ref mFontStyles, value); }
		}

		Color mTextColor;
		[Styling(StylingTypes.All)]
		public Color TextColor
		{
			get { return mTextColor; }
			set { ChangeProperty("TextColor", ref mTextColor, value); }
		}

		/// <summary>
		/// Label position, saved as two separate numbers, TextX and TextY.
		/// </summary>
		Point mTextLocation;
		public Point TextLocation
		{
			get { return mTextLocation; }
			set { ChangeProperty("TextLocation", ref mTextLocation, value); }
		}

		#endregion //Text

		LineType mLineType;
		public LineType LineType
		{
			get { return mLineType; }
			set { ChangeProperty("LineType", ref mLineType, value); }
		}

		#region Style

		Color mColor;
		[Styling(StylingTypes.All)]
		public Color Color
		{
			get { return mColor; }
			set { ChangeProperty("Color", ref mColor, value); }
		}

		double mThickness;
		[Styling(StylingTypes.All)]
		public double Thickness
		{
			get { return mThickness; }
			set { ChangeProperty("Thickness", ref mThickness, value); }
		}

		LineStyle mStyle;
		[Styling(StylingTypes.All)]
		public LineStyle Style
		{
			get { return mStyle; }
			set { ChangeProperty("Style", ref mStyle, value); }
		}

		double mOpacity;
		[Styling(StylingTypes.All)]
		public double Opacity
		{
			get { return mOpacity; }
			set { ChangeProperty("Opacity", ref mOpacity, value); }
		}

		public static readonly Color DefaultColor = Colors.Black;
		public static readonly Color DefaultTextColor = Colors.Black;


		/// <summary>
		/// Saved and loaded only when LineType is Curved. For example, a straight line with Curve
		/// 25 reloads with the constructor's 10, or 0 after the parameterless constructor.
		/// </summary>
		double mCurve;
		public double Curve
		{
			get { return mCurve; }
			set
			{
				ChangeProperty("Curve", ref mCurve, value);
			}
		}

		#endregion //Style

		#endregion //Dna Properties

		/// <summary>
		/// Id has no setter, so an undo or redo of the Id change raised by AssignDiagram or
		/// LoadCore writes the field directly; every other property goes to the base handler.
		/// </summary>
		protected override void ChangeDataValueCore(Northwoods.GoXam.Model.ModelChangedEventArgs e, bool undo)
		{
			if (e.PropertyName == "Id")
				mId = (long)e.GetValue(undo);
			else
				base.ChangeDataValueCore(e, undo);
		}

		/// <summary>
		/// Goes through the ICloneable implementation and casts the result back to DiagramLine.
		/// </summary>
		public DiagramLine Clone() { return (DiagramLine)((ICloneable)this).Clone(); }

		#region IAssignedIdentity Members

		bool IAssignedIdentity.HasValidId
		{ get { return mDiagramInfo != null; } }

		/// <summary>
		/// Only the first call has an effect: it attaches the diagram, draws a fresh id and returns
		/// true. Later calls return false and keep the existing diagram and id. Example: a line
		/// built with the parameterless constructor has id 0; if the provider returns 7, an Id
		/// change from 0 to 7 is raised and IdAssigned fires. If the new id equals the old one,
		/// neither is raised.
		/// </summary>
		public bool AssignDiagram(DiagramInfo newDiagram)
		{
			if (newDiagram == null)
				throw new ArgumentNullException("newDiagram");

			if (mDiagramInfo == null)
			{
				mDiagramInfo = newDiagram;
				long oldId = mId;
				mId = mDiagramInfo.IdProvider.NewId(this.IdType);
				if (oldId != mId)
				{
					OnPropertyChanged(new ModelChangedEventArgs("Id", this, oldId, mId));
					OnIdAssigned(EventArgs.Empty);
				}
				return true;
			}
			return false;
		}

		event EventHandler mIdAssigned;
		void OnIdAssigned(EventArgs e)
		{
			// Copying the delegate to a local means a handler removed after the null check cannot
			// cause a call on null.
			EventHandler idAssigned = mIdAssigned;
			if (idAssigned != null)
			{
				idAssigned(this, e);
			}
		}
		event EventHandler IAssignedIdentity.IdAssigned { add { mIdAssigned += value; } remove { mIdAssigned -= value; } }
		#endregion

		#region Serialization

		/// <summary>
		/// Enums are saved by name, colours through ColorHelper and the text location as two
		/// numbers. LoadCore reads the same keys and parses the enum names with Enum.Parse, which
		/// throws on a name it does not know.
		/// </summary>
		internal override void SaveCore(IDnaSerializationContext context)
		{
			context.WriteData("Id", this.IdPair);
			context.WriteData("LineType", this.mLineType.ToString());
			context.WriteData("FromItemId", mFromItemId);
			context.WriteData("ToItemId", mToItemId);
			context.WriteData("FromItemPort", mFromItemPort);
			context.WriteData("ToItemPort", mToItemPort);
			context.WriteData("FromArrowhead", this.mFromArrowhead.ToString());
			context.WriteData("ToArrowhead", this.mToArrowhead.ToString());
			context.WriteData("FromArrowDirection", this.mFromArrowDirection.ToString());
			context.WriteData("ToArrowDirection", this.mToArrowDirection.ToString());
			context.WriteData("Points", (mPoints ?? new PointList(new Point[0])).ToXmlString());
			context.WriteData("Text", this.mText);
			context.WriteData("FontFamily", this.mFontFamily);
			context.WriteData("FontSize", this.mFontSize);
			context.WriteData("FontStyles", this.mFontStyles.ToString());
			context.WriteData("TextColor", ColorHelper.ToXmlString(mTextColor));
			context.WriteData("TextX", mTextLocation.X);
			context.WriteData("TextY", mTextLocation.Y);
			context.WriteData("Color", ColorHelper.ToXmlString(mColor));
			context.WriteData("Thickness", mThickness);
			context.WriteData("Style", mStyle.ToString());
			context.WriteData("Opacity", mOpacity);
			// LoadCore makes the same test after reading LineType, so Curve is read only when it
			// was written.
			if (this.LineType == Sketch.ObjectModel.LineType.Curved)
			{
				context.WriteData("Curve", mCurve);
			}
		}

		internal override void LoadCore(IDnaDeserializationContext context)
		{
			// Without a diagram there is no provider to map through, so the id is reset to 0. With
			// a diagram, the saved id goes through ReadMappedId.
			long oldId = mId;
			if (mDiagramInfo == null)
				mId = 0;
			else
				mId = context.ReadMappedId("Id", mDiagramInfo.IdProvider).Value;
			// Raised only when the value really differs, as in AssignDiagram.
			if (oldId != mId)
				OnPropertyChanged(new ModelChangedEventArgs("Id", this, oldId, mId));


			// LineType has to be set before the Curve test at the end of this method.
			LineType = (LineType)Enum.Parse(typeof(LineType), context.ReadString("LineType"));
			// With a diagram, both end ids are mapped as "DGI" ids through its provider; without
			// one, the saved numbers are kept as they are.
			if (mDiagramInfo == null)
			{
				FromItemId = context.ReadInt64("FromItemId");
				ToItemId = context.ReadInt64("ToItemId");
			}
			else
			{
				FromItemId = context.MapId(new IdPair("DGI", context.ReadInt64("FromItemId")),
					mDiagramInfo.IdProvider).Value;
				ToItemId = context.MapId(new IdPair("DGI", context.ReadInt64("ToItemId")),
					mDiagramInfo.IdProvider).Value;
			}
			FromItemPort = context.ReadString("FromItemPort");
			ToItemPort = context.ReadString("ToItemPort");
			FromArrowhead = (Arrowhead)Enum.Parse(typeof(Arrowhead), context.ReadString("FromArrowhead"));
			ToArrowhead = (Arrowhead)Enum.Parse(typeof(Arrowhead), context.ReadString("ToArrowhead"));
			FromArrowDirection = (ArrowDirection)Enum.Parse(typeof(ArrowDirection), context.ReadString("FromArrowDirection"));
			ToArrowDirection = (ArrowDirection)Enum.Parse(typeof(ArrowDirection), context.ReadString("ToArrowDirection"));
			// Reads back what SaveCore wrote, including the empty list written in place of null
			// points.
			Points = PointList.FromXmlString(context.ReadString("Points"));
			Text = context.ReadString("Text");
			FontFamily = context.ReadString("FontFamily");
			FontSize = context.ReadDouble("FontSize");
			FontStyles = (FontStyles)Enum.Parse(typeof(FontStyles), context.ReadString("FontStyles"));
			TextColor = ColorHelper.FromXmlString(context.ReadString("TextColor"));
			TextLocation = new Point(context.ReadDouble("TextX"), context.ReadDouble("TextY"));
			Color = ColorHelper.FromXmlString(context.ReadString("Color"));
			Thickness = context.ReadDouble("Thickness");
			Style = (LineStyle)Enum.Parse(typeof(LineStyle), context.ReadString("Style"));
			Opacity = context.ReadDouble("Opacity");
			if (this.LineType == Sketch.ObjectModel.LineType.Curved)
			{
				Curve = context.ReadDouble("Curve");
			}
		}
		#endregion
	}
}
