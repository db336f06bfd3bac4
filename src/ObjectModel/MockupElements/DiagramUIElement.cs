/*
 * Adds enabled and desaturated flags to diagram items, both recorded for undo through
 * ChangeProperty and saved and loaded after the base item fields.
 */
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Windows.Media;


namespace Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements
{
    public abstract class DiagramUIElement : DiagramItem, IDesaturatedItem
    {
        static public readonly Color DefaultBackgroundColor = Colors.White;
        static public readonly Color DefaultBorderColor = Colors.Black;
        static public readonly Color DefaultSecondaryColor = Color.FromArgb(0xFF, 0x81, 0xA7, 0xE8);

        #region Properties
        bool mIsEnabled;

        [Styling(StylingTypes.CopiedStyling)]
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set 
            {
                ChangeProperty<bool>("IsEnabled", ref mIsEnabled, value);
            }
        }

        bool mIsDesaturated;

        [Styling(StylingTypes.All)]
        public bool IsDesaturated
        {
            get { return mIsDesaturated; }
            set 
            {
                ChangeProperty<bool>("IsDesaturated", ref mIsDesaturated, value);
            }
        }
        #endregion


        #region Constructors
        internal DiagramUIElement()
        {
        }

        /// <summary>
        /// Elements built with a diagram start enabled; the parameterless form used by cloning
        /// leaves the flag false until LoadCore reads it.
        /// </summary>
        internal DiagramUIElement(DiagramInfo diagramInfo, bool isNew) : base(diagramInfo, isNew)
        {
            mIsEnabled = true;
        }
        #endregion

        internal override void SaveCore(IDnaSerializationContext context)
        {
            base.SaveCore(context);

            context.WriteData("IsEnabled", mIsEnabled);
            context.WriteData("IsDesaturated", mIsDesaturated);
        }
        /// <summary>
        /// Reads the flags after the base fields through their setters, so they are recorded like
        /// any other change.
        /// </summary>
        internal override void LoadCore(IDnaDeserializationContext context)
        {
            base.LoadCore(context);

            this.IsEnabled = context.ReadBoolean("IsEnabled");
            this.IsDesaturated = context.ReadBoolean("IsDesaturated");
        }

    }
}
