/*
 * Describes the arrowheads and directions at both ends of a link as a value that cannot change,
 * and lets XAML build one. ArrowheadSetup compares all four parts for equality and mixes their
 * hashes, so setups that are equal hash alike. The markup extension holds one setup. Because the
 * struct has no setters, each property setter rebuilds the setup with one part replaced.
 * ProvideValue returns whatever has been built so far.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Ralbevio.LannoRex.Sketch.ObjectModel;
namespace Ralbevio.LannoRex.Sketch.UI
{
    internal struct ArrowheadSetup : IEquatable<ArrowheadSetup>
    {
        Arrowhead mFromArrowhead;
        Arrowhead mToArrowhead;
        ArrowDirection mFromDirection;
        ArrowDirection mToDirection;
        public ArrowheadSetup(Arrowhead fromArrowhead, Arrowhead toArrowhead,
            ArrowDirection fromDirection, ArrowDirection toDirection)
        {
            mFromArrowhead = fromArrowhead;
            mToArrowhead = toArrowhead;
            mFromDirection = fromDirection;
            mToDirection = toDirection;
        }
        public Arrowhead FromArrowhead
        {
            get { return mFromArrowhead; }
        }
        public Arrowhead ToArrowhead
        {
            get { return mToArrowhead; }
        }
        public ArrowDirection FromDirection
        {
            get { return mFromDirection; }
        }
        public ArrowDirection ToDirection
        {
            get { return mToDirection; }
        }
        public override bool Equals(object obj)
        {
            // A null or non-ArrowheadSetup argument is never equal. Otherwise the unboxed value
            // goes to the typed overload.
            return obj is ArrowheadSetup && Equals((ArrowheadSetup)obj);
        }
        public override int GetHashCode()
        {
            // Each part's hash is shifted by 0, 8, 16 or 24 bits and the results are combined with
            // XOR. If every part hashes to 1, the result is 1 ^ 256 ^ 65536 ^ 16777216 = 16843009.
            return mFromArrowhead.GetHashCode() ^ (mToArrowhead.GetHashCode() << 8)
                ^ (mFromDirection.GetHashCode() << 16) ^ (mToDirection.GetHashCode() << 24);
        }
        public bool Equals(ArrowheadSetup other)
        {
            return mFromArrowhead == other.mFromArrowhead && mToArrowhead == other.mToArrowhead
                && mFromDirection == other.mFromDirection && mToDirection == other.mToDirection;
        }
        /// <summary>
        /// Both operators use the typed Equals, so they always agree with it.
        /// </summary>
        public static bool operator ==(ArrowheadSetup x, ArrowheadSetup y)
        {
            return x.Equals(y);
        }
        public static bool operator !=(ArrowheadSetup x, ArrowheadSetup y)
        {
            return !x.Equals(y);
        }
    }
	/// <summary>
	/// XAML builder whose four attributes can be set in any order; each one replaces a single part
	/// of the stored setup.
	/// </summary>
	[MarkupExtensionReturnType(typeof(ArrowheadSetup))]
	public class ArrowheadSetupHelperExtension : MarkupExtension
	{
        /// <summary>
        /// Starts as the default struct, so any part not set in markup keeps its default value.
        /// </summary>
        ArrowheadSetup mSetup;
		/// <summary>
		/// Initializes a new instance of the ArrowheadSetupHelperExtension class.
		/// </summary>
		public ArrowheadSetupHelperExtension()
		{
		}
        /// <summary>
        /// Gets or sets the FromArrowhead property.
        /// </summary>
        public Arrowhead FromArrowhead
        {
            get { return mSetup.FromArrowhead; }
            set
            {
                // Copies the other three parts so that only FromArrowhead changes; the other
                // setters follow the same pattern.
                mSetup = new ArrowheadSetup(value, mSetup.ToArrowhead,
                    mSetup.FromDirection, mSetup.ToDirection);
            }
        }
        /// <summary>
        /// Gets or sets the ToArrowhead property.
        /// </summary>
        public Arrowhead ToArrowhead
        {
            get { return mSetup.ToArrowhead; }
            set
            {
                mSetup = new ArrowheadSetup(mSetup.FromArrowhead, value,
                    mSetup.FromDirection, mSetup.ToDirection);
            }
        }
        /// <summary>
        /// Gets or sets the FromDirection property.
        /// </summary>
        public ArrowDirection FromDirection
        {
            get { return mSetup.FromDirection; }
            set
            {
                mSetup = new ArrowheadSetup(mSetup.FromArrowhead, mSetup.ToArrowhead,
                    value, mSetup.ToDirection);
            }
        }
        /// <summary>
        /// Gets or sets the ToDirection property.
        /// </summary>
        public ArrowDirection ToDirection
        {
            get { return mSetup.ToDirection; }
            set{ mSetup = new ArrowheadSetup(mSetup.FromArrowhead, mSetup.ToArrowhead,
                mSetup.FromDirection, value);}
        }
        /// <summary>
        /// Returns an ArrowheadSetup structure with the From and To settings provided.
        /// </summary>
        /// <param name="serviceProvider">The serviceProvider parameter is not used.</param>
        /// <returns>An ArrowheadSetup instance.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The struct is boxed when returned, so later setter calls do not change a value that
            // was already handed out.
            return mSetup;
        }
    }
}
