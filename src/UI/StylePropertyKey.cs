/*
 * Immutable key that pairs a property name with a Type, with equality on both parts so it can
 * index dictionaries and sets. The type is compared with Type's == operator and hashed by its own
 * GetHashCode, so a wrapper type hashes by its own override.
 */
using System;
using System.Diagnostics;

namespace Ralbevio.LannoRex.Sketch.UI
{
	[DebuggerDisplay("({Type}, {Name})")]
	struct StylePropertyKey : IEquatable<StylePropertyKey>
	{
		String mName;
		Type mType;

		public StylePropertyKey(String name, Type type)
		{
			mName = name;
			mType = type;
		}

		public String Name
		{
			get
			{
				return mName;
			}
		}

		public Type Type
		{
			get
			{
				return mType;
			}
		}

		public bool Equals(StylePropertyKey other)
		{
			return mType == other.mType && mName == other.mName;
		}

		public override bool Equals(object obj)
		{
			return obj is StylePropertyKey && Equals((StylePropertyKey)obj);
		}

		public override int GetHashCode()
		{
			// Both fields must be non-null here, so a default-constructed key throws
			// NullReferenceException.
			return mName.GetHashCode() ^ (mType.GetHashCode() << 16);
		}

		public override string ToString()
		{
			return "(" + mType.FullName + ", " + mName + ")";
		}

		public static bool operator ==(StylePropertyKey x, StylePropertyKey y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(StylePropertyKey x, StylePropertyKey y)
		{
			return !x.Equals(y);
		}
	}
}
