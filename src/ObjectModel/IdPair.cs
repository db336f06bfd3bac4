/*
 * Immutable two-part key holding a string ID type and a 64-bit ID value, used as the public key
 * type of IdentifiedObjectDictionary. Equality, hashing and text output all treat a null type the
 * same as an empty one, matching the dictionary's storage of null types under an empty string.
 */
using System;
using System.Globalization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
    /// <summary>
    /// Identifies an object by the type of its ID and the ID's value.
    /// </summary>
    public struct IdPair : IEquatable<IdPair>
    {
        #region Fields

        /// <summary>
        /// May be null; the constructor stores whatever it is given.
        /// </summary>
        private string mIdType;
        private long mValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IdPair"/> struct.
        /// </summary>
        /// <param name="idType">The type of the ID.</param>
        /// <param name="value">The value of the ID.</param>
        public IdPair(string idType, long value)
        {
            // No normalization happens here; a null type stays null, and the Equals, GetHashCode
            // and ToString overrides absorb the difference.
            mIdType = idType;
            mValue = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type of the ID.
        /// </summary>
        public string IdType
        {
            get { return mIdType; }
        }

        /// <summary>
        /// Gets the value of the ID.
        /// </summary>
        public long Value
        {
            get { return mValue; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified <see cref="IdPair"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="IdPair"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(IdPair other)
        {
            // The object's value is a 64-bit integer which must be equal for this pair to equal the other.
            if (mValue.Equals(other.mValue) == false)
            {
                return false;
            }

            // Null or empty id types are treated the same (as empty), so if either string is null the other must be null or empty, or if both strings are equal treat them as equal.
            if ((String.IsNullOrEmpty(other.mIdType) && String.IsNullOrEmpty(mIdType)) || mIdType == other.mIdType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A boxed IdPair is unboxed and compared by value; any other object, including null,
            // is unequal.
            return (obj is IdPair ? Equals((IdPair)obj) : false);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="IdPair"/>.</returns>
        public override int GetHashCode()
        {
            // Null and empty types both hash to the value's hash alone, so IdPair(null, 5) and
            // IdPair("", 5), which compare equal, also hash equal, as hashed collections require.
            if (String.IsNullOrEmpty(mIdType))
            {
                return mValue.GetHashCode();
            }
            else
            {
                return mValue.GetHashCode() ^ mIdType.GetHashCode();
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // A null type and an empty type both print as "[]-5" for value 5; a type "Screen"
            // prints as "[Screen]-5". The invariant culture keeps digit formatting independent of
            // the machine's locale.
            if (mIdType != null)
            {
                return String.Format(CultureInfo.InvariantCulture, "[{0}]-{1}", mIdType, mValue);
            }
            else
            {
                return String.Format(CultureInfo.InvariantCulture, "[]-{0}", mValue);
            }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Checks for the equality of the specified <see cref="IdPair"/>.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>Whether the specified <see cref="IdPair"/> is equal to this instance</returns>
        public static bool operator ==(IdPair left, IdPair right)
        {
            // Both operators use the same null-equals-empty rule as Equals(IdPair).
            return left.Equals(right);
        }

        /// <summary>
        /// Checks for the inequality of the specified <see cref="IdPair"/>.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>Whether the specified <see cref="IdPair" />, is not equal to this instance</returns>
        public static bool operator !=(IdPair left, IdPair right)
        {
            return !left.Equals(right);
        }

        #endregion
    }
}
