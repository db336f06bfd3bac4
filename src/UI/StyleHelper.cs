/*
 * Builds, once and on first use, two tables that map a property name to the diagram element types
 * whose public properties carry a StylingAttribute with the automatic or copied styling flag. The
 * scan covers the real types of the object model assembly. It also covers synthetic Type objects:
 * one per Shape value wrapping DiagramShape, and one per library image wrapping DiagramImage, so a
 * rule can single out one shape kind or image. GetTypeForObject maps a live element back to the
 * same cached wrapper, which works because wrappers compare by reference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class StyleHelper
	{
		/// <summary>
		/// Null until ensureStylePropertyTables first runs, and used as the built flag for both
		/// tables.
		/// </summary>
		private static Dictionary<String, HashSet<Type>> mAutoStylePropertyTable;
		private static Dictionary<String, HashSet<Type>> mCopiedStylePropertyTable;
		/// <summary>
		/// One ShapeType per Shape value; these cached instances are the only ones GetTypeForObject
		/// hands out, so their identity stays stable.
		/// </summary>
		private static Dictionary<Shape, Type> mShapeTypes;
		private static Dictionary<ImageSource, Type> mImageTypes;

		public static Dictionary<String, HashSet<Type>> AutoStylePropertyTable
		{
			get
			{
				ensureStylePropertyTables();
				return mAutoStylePropertyTable;
			}
		}

		public static Dictionary<String, HashSet<Type>> CopiedStylePropertyTable
		{
			get
			{
				ensureStylePropertyTables();
				return mCopiedStylePropertyTable;
			}
		}

		/// <summary>
		/// For each type from getAllTypes, records every public instance property with a
		/// StylingAttribute under the property's name. Both tables are filled in locals and
		/// published only at the end, so if the scan throws, the fields stay null and the next
		/// access starts over.
		/// </summary>
		private static void ensureStylePropertyTables()
		{
			if (mAutoStylePropertyTable == null)
			{
				Dictionary<String, HashSet<Type>> newAutoStyles = new Dictionary<String, HashSet<Type>>();
				Dictionary<String, HashSet<Type>> newCopiedStyles = new Dictionary<String, HashSet<Type>>();

				foreach (Type t in getAllTypes())
				{
					if (typeof(DiagramItem).IsAssignableFrom(t) ||
						typeof(DiagramLine).IsAssignableFrom(t))
					{
						foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
						{
							// Only the first StylingAttribute is read. A property declared on a
							// base class is returned for every derived type, so it registers under
							// each of them.
							object[] attr = pi.GetCustomAttributes(typeof(StylingAttribute), true);
							if (attr != null && attr.Length > 0)
							{
								StylingAttribute sa = (StylingAttribute)attr[0];
								// Styling is tested as a flag set, so a value with both
								// AutomaticStyling and CopiedStyling puts the property in both
								// tables.
								if ((sa.Styling & StylingTypes.AutomaticStyling) == StylingTypes.AutomaticStyling)
								{
									HashSet<Type> types;
									// The first type seen for a name creates its set; the HashSet
									// ignores a type added twice.
									if (!newAutoStyles.TryGetValue(pi.Name, out types))
									{
										types = new HashSet<Type>();
										newAutoStyles.Add(pi.Name, types);
									}
									types.Add(t);
								}
								if ((sa.Styling & StylingTypes.CopiedStyling) == StylingTypes.CopiedStyling)
								{
									HashSet<Type> types;
									if (!newCopiedStyles.TryGetValue(pi.Name, out types))
									{
										types = new HashSet<Type>();
										newCopiedStyles.Add(pi.Name, types);
									}
									types.Add(t);
								}
							}
						}
					}
				}

				mAutoStylePropertyTable = newAutoStyles;
				mCopiedStylePropertyTable = newCopiedStyles;
			}
		}

		/// <summary>
		/// For an object whose runtime type is exactly DiagramShape, returns the ShapeType of its
		/// Shape value; for exactly DiagramImage with a library image, returns its
		/// LibraryImageType. Anything else, including subclasses of those two and images not in
		/// ImageLibrary.Images, gets its own runtime type.
		/// </summary>
		public static Type GetTypeForObject(object item)
		{
			if (item != null && item.GetType() == typeof(DiagramShape))
			{
				DiagramShape d = (DiagramShape)item;
				ensureShapeTypes();
				Type key;
				if (mShapeTypes.TryGetValue(d.Shape, out key))
				{
					return key;
				}
			}
			else if (item != null && item.GetType() == typeof(DiagramImage))
			{
				DiagramImage di = (DiagramImage)item;
				// With no image set there is nothing to look up, so the image cache is not even
				// built.
				if(di.Image == null)
				{
					return di.GetType();
				}

				ensureImageTypes();
				Type key;
				if (mImageTypes.TryGetValue(di.Image, out key))
				{
					return key;
				}
			}
			if (item != null)
			{
				return item.GetType();
			}
			return null;
		}
		/// <summary>
		/// Dictionary.Add throws if two Shape members share a value, since they would map to the
		/// same key.
		/// </summary>
		private static void ensureShapeTypes()
		{
			if (mShapeTypes == null)
			{
				Dictionary<Shape, Type> newShapes = new Dictionary<Shape, Type>();
				foreach (Shape s in Enum.GetValues(typeof(Shape)))
				{
					newShapes.Add(s, new ShapeType(s));
				}
				mShapeTypes = newShapes;
			}
		}
		/// <summary>
		/// Reads ImageLibrary.Images only once; a repeated ImageSource in it makes Add throw.
		/// </summary>
		private static void ensureImageTypes()
		{
			if (mImageTypes == null)
			{
				Dictionary<ImageSource, Type> newImages = new Dictionary<ImageSource, Type>();
				foreach (ImageSource s in ImageLibrary.Images)
				{
					newImages.Add(s, new LibraryImageType(s));
				}
				mImageTypes = newImages;
			}
		}

		/// <summary>
		/// Synthetic Type for a subset of an existing class. Nearly every reflection member
		/// forwards to the inner type, so properties, attributes and constructors look identical.
		/// Identity, name and instance tests are its own, and Matches decides which inner-type
		/// instances belong.
		/// </summary>
		abstract class WrapperType : Type
		{
			private readonly Type mInnerType;
			private readonly Guid mGuid;

			protected abstract bool Matches(object o);

			protected WrapperType(Type innerType)
			{
				mInnerType = innerType;
				// A fresh Guid per instance gives each wrapper its own GUID and hash code,
				// consistent with the reference-based Equals.
				mGuid = Guid.NewGuid();
			}

			protected Type InnerType
			{
				get
				{
					return mInnerType;
				}
			}

			public override System.Reflection.Assembly Assembly
			{
				get
				{
					return mInnerType.Assembly;
				}
			}

			public override string AssemblyQualifiedName
			{
				get
				{
					return mInnerType.AssemblyQualifiedName;
				}
			}

			/// <summary>
			/// Only the wrapper itself counts as assignable, not even the inner class.
			/// </summary>
			public override bool IsAssignableFrom(Type c)
			{
				return c == (Type)this;
			}

			/// <summary>
			/// Reporting the inner class as base type makes a ShapeType appear as a subclass of
			/// DiagramShape.
			/// </summary>
			public override Type BaseType
			{
				get
				{
					return mInnerType;
				}
			}

			public override string FullName
			{
				get
				{
					// Differs per wrapper: an image named "Big Arrow" yields the inner namespace
					// plus ".DiagramImage_Big_Arrow".
					return mInnerType.Namespace + "." + this.Name;
				}
			}

			public override Guid GUID
			{
				get
				{
					return mGuid;
				}
			}

			protected override TypeAttributes GetAttributeFlagsImpl()
			{
				return mInnerType.Attributes;
			}

			protected override ConstructorInfo GetConstructorImpl(BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers)
			{
				return mInnerType.GetConstructor(bindingAttr, binder, callConvention, types, modifiers);
			}

			public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr)
			{
				return mInnerType.GetConstructors(bindingAttr);
			}

			public override Type GetElementType()
			{
				return mInnerType.GetElementType();
			}

			public override EventInfo GetEvent(string name, BindingFlags bindingAttr)
			{
				return mInnerType.GetEvent(name, bindingAttr);
			}

			public override EventInfo[] GetEvents(BindingFlags bindingAttr)
			{
				return mInnerType.GetEvents(bindingAttr);
			}

			public override FieldInfo GetField(string name, BindingFlags bindingAttr)
			{
				return mInnerType.GetField(name, bindingAttr);
			}

			public override FieldInfo[] GetFields(BindingFlags bindingAttr)
			{
				return mInnerType.GetFields(bindingAttr);
			}

			public override Type GetInterface(string name, bool ignoreCase)
			{
				return mInnerType.GetInterface(name, ignoreCase);
			}

			public override Type[] GetInterfaces()
			{
				return mInnerType.GetInterfaces();
			}

			public override MemberInfo[] GetMembers(BindingFlags bindingAttr)
			{
				return mInnerType.GetMembers(bindingAttr);
			}

			protected override MethodInfo GetMethodImpl(string name, BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers)
			{
				return mInnerType.GetMethod(name, bindingAttr, binder, callConvention, types, modifiers);
			}

			public override MethodInfo[] GetMethods(BindingFlags bindingAttr)
			{
				return mInnerType.GetMethods(bindingAttr);
			}

			public override Type GetNestedType(string name, BindingFlags bindingAttr)
			{
				return mInnerType.GetNestedType(name, bindingAttr);
			}

			public override Type[] GetNestedTypes(BindingFlags bindingAttr)
			{
				return mInnerType.GetNestedTypes(bindingAttr);
			}

			public override PropertyInfo[] GetProperties(BindingFlags bindingAttr)
			{
				return mInnerType.GetProperties(bindingAttr);
			}

			protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
			{
				return mInnerType.GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
			}

			protected override bool HasElementTypeImpl()
			{
				return mInnerType.HasElementType;
			}

			public override object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] namedParameters)
			{
				return mInnerType.InvokeMember(name, invokeAttr, binder, target, args, modifiers, culture, namedParameters);
			}

			protected override bool IsArrayImpl()
			{
				return mInnerType.IsArray;
			}

			protected override bool IsByRefImpl()
			{
				return mInnerType.IsByRef;
			}

			protected override bool IsCOMObjectImpl()
			{
				return mInnerType.IsCOMObject;
			}

			protected override bool IsPointerImpl()
			{
				return mInnerType.IsPointer;
			}

			protected override bool IsPrimitiveImpl()
			{
				return mInnerType.IsPrimitive;
			}

			public override System.Reflection.Module Module
			{
				get
				{
					return mInnerType.Module;
				}
			}

			public override string Namespace
			{
				get
				{
					return mInnerType.Namespace;
				}
			}

			public override Type UnderlyingSystemType
			{
				get
				{
					return mInnerType;
				}
			}

			public override int GetHashCode()
			{
				return mGuid.GetHashCode();
			}

			/// <summary>
			/// Equal only to the very same instance; any other type, including the inner one,
			/// compares unequal.
			/// </summary>
			public override bool Equals(object o)
			{
				WrapperType wt = o as WrapperType;
				return ((Type)wt != null) && equals(wt);
			}

			public override bool Equals(Type o)
			{
				WrapperType wt = (object)o as WrapperType;
				return ((Type)wt != null) && equals(wt);
			}

			private bool equals(WrapperType other)
			{
				return object.ReferenceEquals(this, other);
			}

			public override object[] GetCustomAttributes(Type attributeType, bool inherit)
			{
				return mInnerType.GetCustomAttributes(attributeType, inherit);
			}

			public override object[] GetCustomAttributes(bool inherit)
			{
				return mInnerType.GetCustomAttributes(inherit);
			}

			public override bool IsDefined(Type attributeType, bool inherit)
			{
				return mInnerType.IsDefined(attributeType, inherit);
			}

			public override Type DeclaringType
			{
				get
				{
					return mInnerType.DeclaringType;
				}
			}

			public override System.Reflection.MethodBase DeclaringMethod
			{
				get
				{
					return mInnerType.DeclaringMethod;
				}
			}

			public override bool ContainsGenericParameters
			{
				get { return mInnerType.ContainsGenericParameters; }
			}

			public override Type[] FindInterfaces(TypeFilter filter, object filterCriteria)
			{
				return mInnerType.FindInterfaces(filter, filterCriteria);
			}

			public override MemberInfo[] FindMembers(MemberTypes memberType, BindingFlags bindingAttr, MemberFilter filter, object filterCriteria)
			{
				return mInnerType.FindMembers(memberType, bindingAttr, filter, filterCriteria);
			}

			public override GenericParameterAttributes GenericParameterAttributes
			{
				get { return mInnerType.GenericParameterAttributes; }
			}

			public override int GenericParameterPosition
			{
				get { return mInnerType.GenericParameterPosition; }
			}

			public override int GetArrayRank()
			{
				return mInnerType.GetArrayRank();
			}

			public override IList<CustomAttributeData> GetCustomAttributesData()
			{
				return mInnerType.GetCustomAttributesData();
			}

			public override Type[] GetGenericArguments()
			{
				return mInnerType.GetGenericArguments();
			}

			public override Type[] GetGenericParameterConstraints()
			{
				return mInnerType.GetGenericParameterConstraints();
			}

			public override Type GetGenericTypeDefinition()
			{
				return mInnerType.GetGenericTypeDefinition();
			}

			public override MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
			{
				return mInnerType.GetMember(name, bindingAttr);
			}

			public override MemberInfo[] GetMember(string name, MemberTypes type, BindingFlags bindingAttr)
			{
				return mInnerType.GetMember(name, type, bindingAttr);
			}

			/// <summary>
			/// Rejects, for example, a DiagramShape whose Shape differs from this ShapeType's
			/// value.
			/// </summary>
			public override bool IsInstanceOfType(object o)
			{
				return mInnerType.IsInstanceOfType(o) &&
					Matches(o);
			}

			public override bool IsGenericParameter
			{
				get { return mInnerType.IsGenericParameter; }
			}

			public override bool IsGenericType
			{
				get { return mInnerType.IsGenericType; }
			}

			public override bool IsGenericTypeDefinition
			{
				get { return mInnerType.IsGenericTypeDefinition; }
			}

			public override Type MakeGenericType(params Type[] typeArguments)
			{
				return mInnerType.MakeGenericType(typeArguments);
			}
		}

		class ShapeType : WrapperType
		{
			private Shape mShape;
			private String mName;

			public ShapeType(Shape shape)
				: base(typeof(DiagramShape))
			{
				mShape = shape;
				mName = InnerType.Name + "_" + mShape.ToString();
			}

			protected override bool Matches(object o)
			{
				DiagramShape d = o as DiagramShape;
				return d != null && d.Shape == mShape;
			}

			public override String Name
			{
				get { return mName; }
			}
		}

		class LibraryImageType : WrapperType
		{
			private String mImageName;
			private String mName;

			public LibraryImageType(ImageSource libraryImage)
				: base(typeof(DiagramImage))
			{
				mImageName = ImageLibrary.GetLibraryName(libraryImage);
				mName = InnerType.Name + "_" + mImageName.Replace(" ", "_");
			}

			protected override bool Matches(object o)
			{
				DiagramImage d = o as DiagramImage;
				// Compares library names rather than ImageSource objects, and an element without
				// an image never matches.
				return d != null && d.Image != null && ImageLibrary.GetLibraryName(d.Image) == mImageName;
			}

            public override string Name
            {
                get { return mName; }
            }
		}

        /// <summary>
        /// Yields the types of DiagramInfo's assembly, then every ShapeType, then every
        /// LibraryImageType. Because this is an iterator, both caches are ensured when enumeration
        /// starts, before their Values are read.
        /// </summary>
        private static IEnumerable<Type> getAllTypes()
        {
            ensureShapeTypes();
            ensureImageTypes();

			Type[] types = typeof(DiagramInfo).Assembly.GetTypes();
			for (int i = 0; i < types.Length; i++) yield return types[i];

            foreach (Type t in mShapeTypes.Values) yield return t;

            foreach (Type t in mImageTypes.Values) yield return t;
        }
	}
}
