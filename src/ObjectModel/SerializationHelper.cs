/*
 * Writes and reads the lists of a DNA document. Item and line lists hold elements of many classes:
 * each element is a child item named after its class and is read back by creating that class for
 * the diagram being loaded (constructor (DiagramInfo, bool) with isNew false); an element of an
 * unknown class is skipped. The list order is the z-order. Homogenous lists hold one class under a
 * fixed item name. Group membership is not saved; FixupGroups rebuilds it from the items'
 * ParentGroupId, and FixupLines detaches line ends whose item is not there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// List and relink helpers for saving and loading diagrams.
	/// </summary>
	internal static class SerializationHelper
	{
		/// <summary>
		/// Writes the items as a child item <paramref name="name"/>, each under its class name.
		/// </summary>
		public static void WriteItemList(IDnaSerializationContext context, IEnumerable<DiagramItem> items, string name)
		{
			context.WriteItem(name, new ListWriter<DiagramItem>(items, null));
		}

		/// <summary>
		/// Writes the lines as a child item <paramref name="name"/>, each under its class name.
		/// </summary>
		public static void WriteLineList(IDnaSerializationContext context, IEnumerable<DiagramLine> lines, string name)
		{
			context.WriteItem(name, new ListWriter<DiagramLine>(lines, null));
		}

		/// <summary>
		/// Reads the current child item (an item list) into new items of <paramref name="diagram"/>.
		/// </summary>
		public static IList<DiagramItem> ReadItemList(IDnaDeserializationContext context, DiagramInfo diagram)
		{
			ListReader<DiagramItem> reader = new ListReader<DiagramItem>(name => createElement<DiagramItem>(name, diagram));
			context.ReadItem(reader);
			return reader.Result;
		}

		/// <summary>
		/// Reads the current child item (a line list) into new lines of <paramref name="diagram"/>.
		/// </summary>
		public static IList<DiagramLine> ReadLineList(IDnaDeserializationContext context, DiagramInfo diagram)
		{
			ListReader<DiagramLine> reader = new ListReader<DiagramLine>(name => createElement<DiagramLine>(name, diagram));
			context.ReadItem(reader);
			return reader.Result;
		}

		/// <summary>
		/// Writes the elements as a child item <paramref name="listName"/>, each named
		/// <paramref name="itemName"/>.
		/// </summary>
		public static void WriteHomogenousList<T>(IDnaSerializationContext context, IEnumerable<T> items, string listName, string itemName) where T : IDnaSerializable
		{
			context.WriteItem(listName, new ListWriter<T>(items, itemName));
		}

		/// <summary>
		/// Reads the current child item (a homogenous list); children not named
		/// <paramref name="itemName"/> are skipped.
		/// </summary>
		public static IList<T> ReadHomogenousList<T>(IDnaDeserializationContext context, string itemName) where T : IDnaSerializable, new()
		{
			ListReader<T> reader = new ListReader<T>(name => name == itemName ? new T() : default(T));
			context.ReadItem(reader);
			return reader.Result;
		}

		/// <summary>
		/// Adds each item with a parent group to that group's SubitemIds; an item whose group is
		/// not found is taken out of its group.
		/// </summary>
		public static void FixupGroups(IEnumerable<DiagramItem> items, Func<long, DiagramItem> findGroup)
		{
			foreach (DiagramItem item in items)
			{
				if (item.ParentGroupId == 0)
					continue;
				DiagramItem group = findGroup(item.ParentGroupId);
				if (group != null && group.IsGroup)
				{
					if (!group.SubitemIds.Contains(item.Id))
						group.SubitemIds.Add(item.Id);
				}
				else
				{
					item.ParentGroupId = 0;
				}
			}
		}

		/// <summary>
		/// Detaches each line end whose item does not exist.
		/// </summary>
		public static void FixupLines(IEnumerable<DiagramLine> lines, Func<long, bool> itemExists)
		{
			foreach (DiagramLine line in lines)
			{
				if (line.FromItemId != 0 && !itemExists(line.FromItemId))
				{
					line.FromItemId = 0;
					line.FromItemPort = null;
				}
				if (line.ToItemId != 0 && !itemExists(line.ToItemId))
				{
					line.ToItemId = 0;
					line.ToItemPort = null;
				}
			}
		}

		/// <summary>
		/// Creates the model class named <paramref name="typeName"/> for the diagram, or returns null
		/// when no such class derives from <typeparamref name="T"/>.
		/// </summary>
		private static T createElement<T>(string typeName, DiagramInfo diagram) where T : class
		{
			ConstructorInfo ctor;
			if (typeName == null || !mElementConstructors.Value.TryGetValue(typeName, out ctor) || !typeof(T).IsAssignableFrom(ctor.DeclaringType))
				return null;
			return (T)ctor.Invoke(new object[] { diagram, false });
		}

		/// <summary>
		/// The (DiagramInfo, bool) constructors of the concrete item and line classes by class name,
		/// found on first use.
		/// </summary>
		private static readonly Lazy<Dictionary<string, ConstructorInfo>> mElementConstructors = new Lazy<Dictionary<string, ConstructorInfo>>(() =>
		{
			Dictionary<string, ConstructorInfo> constructors = new Dictionary<string, ConstructorInfo>();
			foreach (Type t in typeof(SerializationHelper).Assembly.GetTypes())
				if (!t.IsAbstract && (typeof(DiagramItem).IsAssignableFrom(t) || typeof(DiagramLine).IsAssignableFrom(t)))
					constructors[t.Name] = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
						null, new[] { typeof(DiagramInfo), typeof(bool) }, null);
			return constructors;
		});

		#region ListWriter, ListReader (classes)

		/// <summary>
		/// Saves each element as a child item, named itemName or else after the element's class.
		/// </summary>
		private class ListWriter<T> : IDnaSerializable where T : IDnaSerializable
		{
			private IEnumerable<T> mElements;
			private string mItemName;

			public ListWriter(IEnumerable<T> elements, string itemName)
			{
				mElements = elements;
				mItemName = itemName;
			}

			public void Save(IDnaSerializationContext context)
			{
				foreach (T element in mElements)
					context.WriteItem(mItemName ?? element.GetType().Name, element);
			}

			public void Load(IDnaDeserializationContext context)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Loads each child item into the element the factory makes for its name; a child the
		/// factory gives null for is skipped.
		/// </summary>
		private class ListReader<T> : IDnaSerializable where T : IDnaSerializable
		{
			private Func<string, T> mFactory;
			public List<T> Result = new List<T>();

			public ListReader(Func<string, T> factory)
			{
				mFactory = factory;
			}

			public void Save(IDnaSerializationContext context)
			{
				throw new NotSupportedException();
			}

			public void Load(IDnaDeserializationContext context)
			{
				string name;
				while ((name = context.NextItem()) != null)
				{
					T element = mFactory(name);
					if (element != null)
					{
						context.ReadItem(element);
						Result.Add(element);
					}
				}
			}
		}

		#endregion
	}
}
