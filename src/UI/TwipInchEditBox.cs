/*
 * Shows and edits a length that is stored as a twip count but displayed as an inch figure followed
 * by a unit label. The box replaces the part group its base class generates with a nested group
 * that holds one numeric part and a suffix TextBlock. It binds Value and InitialValue from box to
 * group to part, so all three hold the same twip number. Only the innermost part converts units:
 * it formats twips as inches for display and turns typed inches back into twips, and the group
 * passes spin requests on to that part.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Editors.Parts;
using ActiproSoftware.Windows.Controls.Editors.Parts.Primitives;
using ActiproSoftware.Windows.Controls.Editors.Primitives;
using System.Globalization;
using System.Windows.Data;

namespace Ralbevio.LannoRex.Sketch.UI
{
    class TwipInchEditBox : ParameterDoubleEditBox
    {
        /// <summary>
        /// One converter instance is shared by every box and serves both as StringValueConverter
        /// and for the two overrides below, so text conversion matches whichever path the base
        /// class takes.
        /// </summary>
        private static readonly StringTwipsToInchesConverter Converter = new StringTwipsToInchesConverter();
        
        public TwipInchEditBox()
            : base()
        {
            this.StringValueConverter = Converter;
        }

        protected override double? ConvertFromString(string text)
        {
            return Converter.ConvertFromString(text);
        }
        protected override string ConvertToString(double? value)
        {
            return Converter.ConvertToString(value);
        }

        protected override void GenerateDefaultItems(SlottedItemCollection defaultItems)
        {
            base.GenerateDefaultItems(defaultItems);
            // The base group is removed only when it is the last generated item, so a base list
            // that is empty or ends in something else is kept as is and just gains the custom
            // group.
            if (defaultItems.Count > 0)
            {
                if (defaultItems[defaultItems.Count - 1] is ActiproSoftware.Windows.Controls.Editors.Parts.DoublePartGroup)
                    defaultItems.RemoveAt(defaultItems.Count - 1);
            }
            CustomDoublePartGroup group = new CustomDoublePartGroup();
            group.ParentEditBox = this;
            SyncBinding.CreateBinding(this, TypeSpecificEditBoxBase<double?>.InitialValueProperty, group, TypeSpecificPartGroupBase<double?>.InitialValueProperty, UpdateSourceTrigger.PropertyChanged);
            SyncBinding.CreateBinding(this, TypeSpecificEditBoxBase<double?>.ValueProperty, group, TypeSpecificPartGroupBase<double?>.ValueProperty, UpdateSourceTrigger.PropertyChanged);
            defaultItems.Add(group);
        }

        class CustomDoublePartGroup : ActiproSoftware.Windows.Controls.Editors.Parts.DoublePartGroup, ISpinnable
        {
            /// <summary>
            /// Assigned only in GenerateDefaultItems, so the spin members below depend on the items
            /// having been generated first.
            /// </summary>
            private CustomDoublePart mPart;

            protected override double? ConvertFromString(string text)
            {
                return base.ConvertFromString(text);
            }
            protected override string ConvertToString(double? value)
            {
                return base.ConvertToString(value);
            }

            protected override void GenerateDefaultItems(SlottedItemCollection defaultItems)
            {
                mPart = new CustomDoublePart();
                mPart.ParentGroup = this;
                mPart.MoveFocusCharacters = Properties.Resources.InchesSuffix + " ";
                SyncBinding.CreateBinding(this, TypeSpecificPartGroupBase<double?>.InitialValueProperty, mPart, TypeSpecificPartBase<double?>.InitialValueProperty, UpdateSourceTrigger.PropertyChanged);
                SyncBinding.CreateBinding(this, TypeSpecificPartGroupBase<double?>.ValueProperty, mPart, TypeSpecificPartBase<double?>.ValueProperty, UpdateSourceTrigger.PropertyChanged);
                defaultItems.Add(mPart);
                TextBlock unit = new TextBlock();
                unit.Margin = new Thickness(0);
                unit.Padding = new Thickness(0);
                unit.Background = Brushes.Transparent;
                unit.Text = Properties.Resources.InchesSuffix;
                defaultItems.Add(unit);
            }

            bool ISpinnable.CanDecrement
            {
                get { return mPart.CanDecrement; }
            }
            bool ISpinnable.CanIncrement
            {
                get { return mPart.CanIncrement; }
            }
            void ISpinnable.Decrement()
            {
                mPart.Decrement();
            }
            void ISpinnable.Increment()
            {
                mPart.Increment();
            }
        }

        class CustomDoublePart : ActiproSoftware.Windows.Controls.Editors.Parts.DoublePart
        {
            protected override string GetString(double? value)
            {
                // Value is in twips and is shown with two decimals in the current culture, so a
                // value that converts to 1.5 inches reads "1.50" under en-US; a null value shows
                // no text.
                if (value.HasValue)
                    return MeasureHelper.Convert(value.Value, MeasureUnit.Twips, MeasureUnit.Inches).ToString("N2", CultureInfo.CurrentCulture);
                return null;
            }
            protected override bool TryGetEffectiveValue(string stringValue, out double? value)
            {
                // The base parses the typed text as an inch figure; on success it is turned back
                // into twips so Value keeps the stored unit, and a failed parse returns false
                // without converting.
                if (base.TryGetEffectiveValue(stringValue, out value))
                {
                    value = MeasureHelper.Convert(value.Value, MeasureUnit.Inches, MeasureUnit.Twips);
                    return true;
                }
                return false;
            }
        }
    }
}
