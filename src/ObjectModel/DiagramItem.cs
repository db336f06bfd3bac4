/*
 * Holds the state common to every diagram item: a numeric id from the diagram's id provider,
 * location, parent group id, size, angle, opacity and text styling. Each setter routes through
 * ChangeProperty so changes are recorded for undo, after filtering out values such as NaN
 * coordinates, out-of-range opacity or unsupported alignments. An item may be created without a
 * diagram; AssignDiagram then attaches it once and draws its id, reporting the id change so it can
 * be undone. SaveCore writes the fields by name, and LoadCore reads them back through the setters,
 * remapping ids when a diagram is attached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Linq;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
    public abstract class DiagramItem : ModelObject, IIdentifiedObject, IAssignedIdentity
    {
        static public readonly Color DefaultContentColor = Colors.Black;
        /// <summary>
        /// Alignment groups built by OR-ing flags, used as masks against
        /// SupportedContentAlignments.
        /// </summary>
        internal static readonly ContentAlignment TopContentAlignments = ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight;
        internal static readonly ContentAlignment MiddleContentAlignments = ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight;
        internal static readonly ContentAlignment BottomContentAlignments = ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight;
        internal static readonly ContentAlignment AllContentAlignments = TopContentAlignments | MiddleContentAlignments | BottomContentAlignments;

        private DiagramInfo mDiagramInfo;
        private long mId;
        private Point mLocation;
        private long mParentGroupId;
        private double mWidth;
        private double mHeight;
        private double mOpacity;
        private double mAngle;
        private string mText = null;
        private string mFontFamily;
        private double mFontSize;
        private FontStyles mFontStyles;
        private ContentAlignment mContentAlignment;
        private Color mContentColor;


        #region Constructors

        /// <summary>
        /// Leaves every field at its default (id 0, no diagram, opacity 0). CloneCore uses this
        /// form, and loading then fills in the state.
        /// </summary>
        internal DiagramItem()
        {
        }

        /// <summary>
        /// Without isNew the id stays 0 until LoadCore or AssignDiagram sets it.
        /// </summary>
        internal DiagramItem(DiagramInfo diagramInfo, bool isNew)
        {
            if (diagramInfo == null) { throw new ArgumentNullException("diagramInfo"); }

            mDiagramInfo = diagramInfo;
            if (isNew)
            {
                mId = diagramInfo.IdProvider.NewId(this.IdType);
            }

            mOpacity = 1.0;
            mContentAlignment = ContentAlignment.MiddleCenter;
            mContentColor = DefaultContentColor;

            mFontFamily = "Comic Sans MS";
            mFontSize = 12.0;
        }

        #endregion

        /// <summary>
        /// Id has no setter, so it is not in the replay property table; id changes are undone
        /// through ChangeDataValueCore instead.
        /// </summary>
        public long Id 
        { 
            get { return mId; } 
        }
        /// <summary>
        /// Fixed type tag used when asking the provider for ids and when saving and mapping them.
        /// </summary>
        public string IdType 
        { 
            get { return "DGI"; } 
        }
        public IdPair IdPair 
        { 
            get { return new IdPair(this.IdType, this.Id); } 
        }
        public virtual bool IsGroup 
        { 
            get { return false; } 
        }

        public Point Location
        {
            get { return mLocation; }
            set 
            {
                // A point with NaN in either coordinate is ignored and not recorded.
                if (!Double.IsNaN(value.X) && !Double.IsNaN(value.Y))
                {
                    ChangeProperty<Point>("Location", ref mLocation, value);
                }
            }
        }
        /// <summary>
        /// Base items have no subitems: the getter returns null and the setter throws.
        /// </summary>
        public virtual IList<long> SubitemIds
        {
            get { return null; }
            set { throw new NotSupportedException(); }
        }
        public long ParentGroupId
        {
            get { return mParentGroupId; }
            set 
            {
                ChangeProperty<long>("ParentGroupId", ref mParentGroupId, value); 
            }
        }

        #region Size and Angle Properties

        [Styling(StylingTypes.AutomaticStyling)]
        public double Width
        {
            get 
            { 
                return mWidth;
            }
            set 
            {
                // NaN only triggers a debug assertion; the value is still stored and recorded.
                if (Double.IsNaN(value))
                {
                    Debug.Fail("Someone is trying to set the width to NaN.");
                }
                ChangeProperty<double>("Width", ref mWidth, value); 
            }
        }

        [Styling(StylingTypes.AutomaticStyling)]
        public double Height
        {
            get { return mHeight; }
            set 
            {
                if (Double.IsNaN(value))
                {
                    Debug.Fail("Someone is trying to set the height to NaN.");
                }
                ChangeProperty<double>("Height", ref mHeight, value); 
            }
        }

        [Styling(StylingTypes.All)]
        public double Opacity
        {
            get { return mOpacity; }
            set 
            {
                if (!Double.IsNaN(value))
                {
                    // The value is clamped to 0..1 before comparing, so 1.7 is stored as 1.0 and
                    // -0.2 as 0; NaN is ignored.
                    ChangeProperty<double>("Opacity", ref mOpacity, Math.Min(1.0, Math.Max(0, value))); 
                }
            }
        }

        public double Angle
        {
            get 
            { 
                return mAngle; 
            }
            set 
            {
                if (!Double.IsNaN(value))
                {
                    ChangeProperty<double>("Angle", ref mAngle, value);
                }
            }
        }
        #endregion Size and Angle Properties
        
        #region Text related properties

        public virtual bool SupportsRouting
        {
            get { return false; }
        }
        public virtual TextSupportModes TextSupport
        {
            get { return TextSupportModes.Full; }
        }
        public virtual string Text
        {
            get 
            { return mText; }
            set 
            { 
                ChangeProperty<string>("Text", ref mText, value); 
            }
        }

        [Styling(StylingTypes.All)]
        public string FontFamily
        {
            get { return mFontFamily; }
            set 
            {
                ChangeProperty<string>("FontFamily", ref mFontFamily, value); 
            }
        }

        [Styling(StylingTypes.All)]
        public double FontSize
        {
            get { return mFontSize; }
            set 
            {
                ChangeProperty<double>("FontSize", ref mFontSize, value); 
            }
        }

        [Styling(StylingTypes.All)]
        public FontStyles FontStyles
        {
            get { return mFontStyles; }

            set { ChangeProperty<FontStyles>("FontStyles", ref mFontStyles, value); }
        }

        [Styling(StylingTypes.CopiedStyling)]
        public ContentAlignment ContentAlignment
        {
            get { return mContentAlignment; }
            set
            {
                // Accepted only when every flag in value is among SupportedContentAlignments. For
                // example, TopLeft on an item supporting only the middle row fails the mask test,
                // and the old alignment stays without any error.
                if ((value & this.SupportedContentAlignments) == value)
                {
                    ChangeProperty<ContentAlignment>("ContentAlignment", ref mContentAlignment, value); 
                }
            }
        }
        public virtual ContentAlignment SupportedContentAlignments
        {
            get { return AllContentAlignments; }
        }


        // Used for text display on this item only (not for export)
        [Styling(StylingTypes.All)]
        public virtual Color ContentColor
        {
            get { return mContentColor; }
            set 
            {
                ChangeProperty<Color>("ContentColor", ref mContentColor, value); 
            }
        }

        #endregion Text related properties

        #region Sizing Methods
        public virtual bool AllowHorizontalSizing
        {
            get { return true; }
        }
        public virtual bool AllowVerticalSizing
        {
            get { return true; }
        }
        #endregion Sizing Methods

        #region Undo/Redo Support

        /// <summary>
        /// Id is read-only, so its recorded changes from AssignDiagram and LoadCore are replayed
        /// here by writing the field directly instead of through reflection.
        /// </summary>
        protected override void ChangeDataValueCore(ModelChangedEventArgs e, bool undo)
        {
            if (e.PropertyName == "Id")
            {
                mId = (long)e.GetValue(undo);
            }
            else
            {
                base.ChangeDataValueCore(e, undo);
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Goes through ModelObject.CloneCore, so the copy is built with the parameterless
        /// constructor and has no diagram, which makes LoadCore give it id 0 and keep the stored
        /// ParentGroupId.
        /// </summary>
        public DiagramItem Clone()
        {
            return (DiagramItem)((ICloneable)this).Clone();
        }

        #endregion




        #region IAssignedIdentity Members

        bool IAssignedIdentity.HasValidId
        {
            // True once a diagram is attached, whether by the constructor or by AssignDiagram.
            get { return mDiagramInfo != null; }
        }
        /// <summary>
        /// Attaches a diagram only when none is attached yet, and returns false otherwise. It draws
        /// a new id even if the item already had one. When the id differs, it records the change
        /// for undo, raises IdAssigned and then calls HandleDiagramAssigned, in that order. It
        /// returns true even when the drawn id equals the old one, and in that case nothing is
        /// raised.
        /// </summary>
        public bool AssignDiagram(DiagramInfo newDiagram)
        {
            if (newDiagram == null) { throw new ArgumentNullException("newDiagram"); }

            if (mDiagramInfo == null)
            {
                //  Set the diagram
                mDiagramInfo = newDiagram;

                //  Generate the Id, but register the change back in the transaction
                long oldId = mId;
                mId = mDiagramInfo.IdProvider.NewId(this.IdType);
                if (oldId != mId)
                {
                    this.OnPropertyChanged(new ModelChangedEventArgs("Id", this, oldId, mId));
                    this.OnIdAssigned(EventArgs.Empty);

                    //  Give the derived class the chance to perform any actions
                    this.HandleDiagramAssigned(newDiagram);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        protected virtual void HandleDiagramAssigned(DiagramInfo diagram)
        {
        }

        //  Handle the property change event
        private event EventHandler mIdAssigned;
        private void OnIdAssigned(EventArgs e)
        {
            // The delegate is copied before the null check so the call uses the handler list as it
            // was when checked.
            EventHandler handler = mIdAssigned;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// Explicit interface event backed by the private mIdAssigned.
        /// </summary>
        event EventHandler IAssignedIdentity.IdAssigned
        {
            add { this.mIdAssigned += value; }
            remove { this.mIdAssigned -= value; }
        }

        #endregion



        #region Load/Save Code

        /// <summary>
        /// Values are written by name, enums as their names and the colour through ColorHelper, so
        /// LoadCore must parse them the same way.
        /// </summary>
        internal override void SaveCore(IDnaSerializationContext context)
        {
            context.WriteData("Id", this.IdPair);
            context.WriteData("X", mLocation.X);
            context.WriteData("Y", mLocation.Y);
            context.WriteData("ParentGroupId", ParentGroupId);
            context.WriteData("Width", mWidth);
            context.WriteData("Height", mHeight);
            context.WriteData("Opacity", mOpacity);
            context.WriteData("Angle", mAngle);
            context.WriteData("Text", mText);
            context.WriteData("FontFamily", mFontFamily);
            context.WriteData("FontSize", mFontSize);
            context.WriteData("FontStyles", mFontStyles.ToString());
            context.WriteData("ContentAlignment", mContentAlignment.ToString());
            context.WriteData("ContentColor", ColorHelper.ToXmlString(mContentColor));
        }
        /// <summary>
        /// Reads back what SaveCore wrote. Values go through the public setters, so each is
        /// recorded for undo and filtered as on any other set: a NaN coordinate is dropped, opacity
        /// is clamped, and an alignment the item does not support is skipped.
        /// </summary>
        internal override void LoadCore(IDnaDeserializationContext context)
        {
            long oldId = mId;
            // With no diagram the id is reset to 0; with one, the saved id pair is mapped through
            // the diagram's id provider.
            if (mDiagramInfo == null)
            {
                mId = 0;
            }
            else
            {
                mId = context.ReadMappedId("Id", mDiagramInfo.IdProvider).Value;
            }
            //  Register as a change, because this is sometimes fired as a property change (i.e., inside a group and needed to change the parent)
            if (oldId != mId)
            {
                this.OnPropertyChanged(new ModelChangedEventArgs("Id", this, oldId, mId));
            }
            this.Location = new Point(context.ReadDouble("X"), context.ReadDouble("Y"));
            // With a diagram, the parent group id goes through the same mapping as item ids, under
            // the DGI type; without one, the stored value is kept.
            if (mDiagramInfo == null)
            {
                this.ParentGroupId = context.ReadInt64("ParentGroupId");
            }
            else
            {
                this.ParentGroupId = context.MapId(new IdPair("DGI", context.ReadInt64("ParentGroupId")), mDiagramInfo.IdProvider).Value;
            }
            this.Width = context.ReadDouble("Width");
            this.Height = context.ReadDouble("Height");
            this.Opacity = context.ReadDouble("Opacity");
            this.Angle = context.ReadDouble("Angle");
            this.Text = context.ReadString("Text");
            this.FontFamily = context.ReadString("FontFamily");
            this.FontSize = context.ReadDouble("FontSize");
            // Both enums are parsed from the names SaveCore wrote, and Enum.Parse throws on a name
            // it does not know.
            this.FontStyles = (FontStyles)Enum.Parse(typeof(FontStyles), context.ReadString("FontStyles"));
            this.ContentAlignment = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), context.ReadString("ContentAlignment"));
            this.ContentColor = ColorHelper.FromXmlString(context.ReadString("ContentColor"));
        }
        #endregion
    }
}
