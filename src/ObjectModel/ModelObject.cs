/*
 * Base for model objects whose changes can be undone and redone. Property setters go through
 * ChangeProperty, which raises PropertyChanged with a ModelChangedEventArgs holding the old and
 * new values. Undo and redo hand that record back through IChangeDataValue.ChangeDataValue. Replay
 * finds the named property by reflection and either sets it or, for a read-only collection
 * property marked for undo, reapplies a stored collection edit. A collection's adds, removals,
 * replacements, moves, clears and item edits are recorded only after HookCollectionForUndo
 * registers it. Cloning writes the object to XML in memory and reads it into a fresh instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Text;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
    public abstract class ModelObject : INotifyPropertyChanged, IChangeDataValue, IDnaSerializable, ICloneable
    {
        #region Class/Standard Implementation for Tracking Property Changes (i.e., Undo Support)

        //  Handle undoing / redoing of changes to this object and to the collections contained in this object
        void IChangeDataValue.ChangeDataValue(ModelChangedEventArgs e, bool undo)
        {
            // e carries the property name plus the old and new values and params, and undo selects
            // which side is reapplied.
            if (e == null) { throw new ArgumentNullException("e"); }
            this.ChangeDataValueCore(e, undo);
        }
        protected virtual void ChangeDataValueCore(ModelChangedEventArgs e, bool undo)
        {
            // Only property records are replayed here, so other change kinds have no effect unless
            // a derived override handles them.
            if (e.Change == ModelChange.Property)
            {
                // GetValue and GetParam give the old side when undo is true and the new side
                // otherwise. Collection records keep a null value and put the edit in the param.
                ChangePropertyValue(this, e.PropertyName, e.GetValue(undo), e.GetParam(undo), undo);
            }
        }
        /// <summary>
        /// Registers a collection so its edits are recorded under propertyName on this object. A
        /// null collection or an empty name is ignored. Hooking the same collection twice keeps the
        /// first name and subscribes only once, so each edit is recorded once.
        /// </summary>
        internal void HookCollectionForUndo(IDiagramUndoableObservableCollection collection, string propertyName)
        {
            if (collection == null || String.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // The map is created on the first hook.
            if (mHookedCollectionTable == null)
            {
                mHookedCollectionTable = new Dictionary<INotifyCollectionChanged, string>();
            }

            if (!mHookedCollectionTable.ContainsKey(collection))
            {
                mHookedCollectionTable.Add(collection, propertyName);
                collection.CollectionChanged += hookedCollection_CollectionChanged;
                collection.Clearing += hookedCollection_Clearing;
                collection.ItemPropertyChanged += hookedCollection_ItemPropertyChanged;
            }
        }
        /// <summary>
        /// The name only has to be non-empty, because the stored entry is found by the collection
        /// alone.
        /// </summary>
        internal void UnhookCollectionForUndo(IDiagramUndoableObservableCollection collection, string propertyName)
        {
            if (collection == null || String.IsNullOrEmpty(propertyName))
            {
                return;
            }

            if (mHookedCollectionTable != null && mHookedCollectionTable.ContainsKey(collection))
            {
                collection.CollectionChanged -= hookedCollection_CollectionChanged;
                collection.Clearing -= hookedCollection_Clearing;
                collection.ItemPropertyChanged -= hookedCollection_ItemPropertyChanged;

                mHookedCollectionTable.Remove(collection);
            }
        }
        //  Hook collection
        private void hookedCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Turns one collection edit into a record whose OldParam undoes it and whose NewParam
            // redoes it. Events from a collection that is not in the table are ignored.
            IDiagramUndoableObservableCollection collection = sender as IDiagramUndoableObservableCollection;
            string propertyName;
            if (mHookedCollectionTable != null && mHookedCollectionTable.TryGetValue(collection, out propertyName))
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Copies the added items into an array that the record owns.
                    object[] items = new object[e.NewItems.Count];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = e.NewItems[i];
                    }
                    // Undo of an add is a removal at the same start index. Its Items array is only
                    // a placeholder of the same length, because the removal loop counts Items and
                    // removes at Index that many times. Example: two items added at index 3 are
                    // undone by removing at index 3 twice.
                    this.OnPropertyChanged(new ModelChangedEventArgs(propertyName, this, null, null)
                    {
                        OldParam = new CollectionChangeInfo()
                        {
                            Action = NotifyCollectionChangedAction.Remove,
                            Index = e.NewStartingIndex,
                            Items = new object[items.Length]
                        },
                        NewParam = new CollectionChangeInfo()
                        {
                            Action = NotifyCollectionChangedAction.Add,
                            Items = items,
                            Index = e.NewStartingIndex
                        }
                    });
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    // Mirror of the add case: undo reinserts the saved items starting at the old
                    // index, and redo removes that many items at that index.
                    object[] items = new object[e.OldItems.Count];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = e.OldItems[i];
                    }
                    this.OnPropertyChanged(new ModelChangedEventArgs(propertyName, this, null, null)
                    {
                        OldParam = new CollectionChangeInfo()
                        {
                            Action = NotifyCollectionChangedAction.Add,
                            Items = items,
                            Index = e.OldStartingIndex
                        },
                        NewParam = new CollectionChangeInfo()
                        {
                            Action = NotifyCollectionChangedAction.Remove,
                            Index = e.OldStartingIndex,
                            Items = new object[items.Length]
                        }
                    });
                }
                else if (e.Action == NotifyCollectionChangedAction.Replace)
                {
                    // Replace keeps both item sets, so undo writes the old items back and redo
                    // writes the new ones, each from OldStartingIndex onward.
                    object[] oldItems = new object[e.OldItems.Count];
                    for (int i = 0; i < oldItems.Length; i++)
                    {
                        oldItems[i] = e.OldItems[i];
                    }
                    object[] newItems = new object[e.NewItems.Count];
                    for (int i = 0; i < newItems.Length; i++)
                    {
                        newItems[i] = e.NewItems[i];
                    }

                    this.OnPropertyChanged(new ModelChangedEventArgs(propertyName, this, null, null)
                    {
                        OldParam = new CollectionChangeInfo()
                        {
                            Action = NotifyCollectionChangedAction.Replace,
                            Items = oldItems,
                            Index = e.OldStartingIndex
                        },
                        NewParam = new CollectionChangeInfo()
                        {
                            Action = NotifyCollectionChangedAction.Replace,
                            Items = newItems,
                            Index = e.OldStartingIndex
                        }
                    });

                }
                else if (e.Action == NotifyCollectionChangedAction.Move)
                {
                    // Undo is the same move with the indexes swapped, and both records use the
                    // count of moved items.
                    this.OnPropertyChanged(new ModelChangedEventArgs(propertyName, this, null, null)
                    {
                        OldParam = new CollectionMoveInfo()
                        {
                            OldIndex = e.NewStartingIndex,
                            NewIndex = e.OldStartingIndex,
                            Count = e.OldItems.Count
                        },
                        NewParam = new CollectionMoveInfo()
                        {
                            OldIndex = e.OldStartingIndex,
                            NewIndex = e.NewStartingIndex,
                            Count = e.OldItems.Count
                        }
                    });
                }
            }
        }
        private void hookedCollection_Clearing(object sender, EventArgs e)
        {
            IDiagramUndoableObservableCollection collection = sender as IDiagramUndoableObservableCollection;
            string propertyName;
            if (mHookedCollectionTable != null && mHookedCollectionTable.TryGetValue(collection, out propertyName))
            {
                // Clearing runs before the collection empties, so the current items can still be
                // copied. Undo re-adds them in their old order and redo clears again.
                object[] items = new object[collection.Count];
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = collection[i];
                }
                this.OnPropertyChanged(new ModelChangedEventArgs(propertyName, this, null, null)
                {
                    OldParam = new CollectionChangeInfo()
                    {
                        Action = NotifyCollectionChangedAction.Reset,
                        Items = items
                    },
                    NewParam = new CollectionChangeInfo()
                    {
                        Action = NotifyCollectionChangedAction.Reset
                    }
                });
            }
        }
        private void hookedCollection_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IDiagramUndoableObservableCollection collection = sender as IDiagramUndoableObservableCollection;
            string propertyName;
            ModelChangedEventArgs modelEvn = e as ModelChangedEventArgs;
            // Item-level edits are forwarded as a record that wraps the item's own change args on
            // both sides. Replay hands those args back to the item with the same undo flag.
            if (mHookedCollectionTable != null && mHookedCollectionTable.TryGetValue(collection, out propertyName))
            {
                this.OnPropertyChanged(new ModelChangedEventArgs(propertyName, this, null, null)
                {
                    OldParam = new CollectionItemChangeInfo()
                    {
                        Args = modelEvn
                    },
                    NewParam = new CollectionItemChangeInfo()
                    {
                        Args = modelEvn
                    }
                });
            }
        }

        /// <summary>
        /// Applies one recorded value by reflection and returns true if something was applied. A
        /// property found in the per-type table is used only when the value fits: null needs a
        /// reference type or a Nullable type, and otherwise the value's type must be assignable.
        /// Writable properties are simply set, and a read-only property is replayed as a collection
        /// edit from valueParameter. Unknown names, mismatched values and read-only properties that
        /// are not collections return false.
        /// </summary>
        protected internal static bool ChangePropertyValue(object target, string propertyName, object value, object valueParameter, bool undo)
        {
            if (target == null) { return false; }
            if (string.IsNullOrEmpty(propertyName)) { return false; }
            Type targetType = target.GetType();
            Dictionary<string, PropertyInfo> propertyTable;
            // Property tables are built once per concrete type and cached in the shared static
            // map.
            if (!mTypeLookupTable.TryGetValue(targetType, out propertyTable))
            {
                propertyTable = initializePropertyTable(targetType);
                mTypeLookupTable[targetType] = propertyTable;
            }
            PropertyInfo property;
            if (propertyTable.TryGetValue(propertyName, out property)
                && ((value == null && (!property.PropertyType.IsValueType || (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)))) || (value != null && property.PropertyType.IsAssignableFrom(value.GetType()))))
            {
                if (property.CanWrite)
                {
                    property.SetValue(target, value, null);
                    return true;
                }
                // Collection properties reach this point because their records carry a null value,
                // which passes the type check for a reference-typed property.
                IDiagramUndoableObservableCollection collection = property.GetValue(target, null) as IDiagramUndoableObservableCollection;
                if (collection != null)
                {
                    changeCollectionValue(collection, valueParameter, undo);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Dispatches on the kind of param stored in the record; an unrecognised or null param
        /// changes nothing.
        /// </summary>
        private static void changeCollectionValue(IDiagramUndoableObservableCollection collection, object valueParam, bool undo)
        {
            CollectionChangeInfo changeInfo = valueParam as CollectionChangeInfo;
            if (changeInfo != null)
            {
                changeCollectionState(collection, changeInfo);
                return;
            }
            CollectionItemChangeInfo itemInfo = valueParam as CollectionItemChangeInfo;
            if (itemInfo != null)
            {
                changeCollectionItem(itemInfo, undo);
                return;
            }
            CollectionMoveInfo moveInfo = valueParam as CollectionMoveInfo;
            if (moveInfo != null)
            {
                changeCollectionState(collection, moveInfo);
            }
        }
        /// <summary>
        /// Reset with items appends the saved items in order, undoing a clear, and Reset without
        /// items clears, redoing it. Add inserts consecutively from Index. Remove deletes at Index
        /// once per item, since later items shift down. Replace overwrites from Index through the
        /// IList indexer.
        /// </summary>
        private static void changeCollectionState(IDiagramUndoableObservableCollection collection, CollectionChangeInfo info)
        {
            if (info.Action == NotifyCollectionChangedAction.Reset)
            {
                if (info.Items != null)
                {
                    foreach (object obj in info.Items)
                    {
                        collection.Add(obj);
                    }
                }
                else
                {
                    collection.Clear();
                }
            }
            else
            {
                if (info.Action == NotifyCollectionChangedAction.Add)
                {
                    for (int i = 0; i < info.Items.Length; i++)
                    {
                        collection.Insert(info.Index + i, info.Items[i]);
                    }
                }
                else if (info.Action == NotifyCollectionChangedAction.Remove)
                {
                    for (int i = 0; i < info.Items.Length; i++)
                    {
                        collection.RemoveAt(info.Index);
                    }
                }
                else if (info.Action == NotifyCollectionChangedAction.Replace)
                {
                    for (int i = 0; i < info.Items.Length; i++)
                    {
                        ((IList)collection)[info.Index + i] = info.Items[i];
                    }
                }
            }
        }
        /// <summary>
        /// Moves Count items from OldIndex to NewIndex one at a time. Moving forward always takes
        /// the item now at OldIndex and inserts it at NewIndex + Count - 1: moving 2 items from 0
        /// to 3 turns [a,b,c,d,e,f] into [b,c,d,e,a,f], then [c,d,e,a,b,f]. Moving backward takes
        /// from OldIndex + x and inserts at NewIndex + x: moving 2 items from 3 to 0 gives
        /// [d,a,b,c,e,f], then [d,e,a,b,c,f].
        /// </summary>
        private static void changeCollectionState(IDiagramUndoableObservableCollection collection, CollectionMoveInfo info)
        {
            int count = info.Count;
            int indexMovePerCount;
            int initialIndexAdjustment;
            if (info.NewIndex > info.OldIndex)
            {
                indexMovePerCount = 0;
                initialIndexAdjustment = count - 1;
            }
            else
            {
                indexMovePerCount = 1;
                initialIndexAdjustment = 0;
            }

            int indexAdjustment = 0;
            for (int x = 0; x < count; x++)
            {
                object tempObject = collection[info.OldIndex + indexAdjustment];
                collection.RemoveAt(info.OldIndex + indexAdjustment);
                collection.Insert(info.NewIndex + initialIndexAdjustment + indexAdjustment, tempObject);
                indexAdjustment += indexMovePerCount;
            }
        }
        /// <summary>
        /// Replays an item's own change on that item; items that do not implement IChangeDataValue
        /// are left as they are.
        /// </summary>
        private static void changeCollectionItem(CollectionItemChangeInfo info, bool undo)
        {
            IChangeDataValue changedModel = info.Args.Data as IChangeDataValue;
            if (changedModel != null)
            {
                changedModel.ChangeDataValue(info.Args, undo);
            }
        }
        /// <summary>
        /// Collects the public, non-indexed instance properties that can be replayed: every
        /// writable one, and a read-only one only when it carries
        /// SupportsDiagramCollectionUndoAttribute with SupportsUndo true.
        /// </summary>
        private static Dictionary<string, PropertyInfo> initializePropertyTable(Type targetType)
        {
            Dictionary<string, PropertyInfo> propertyTable = new Dictionary<string, PropertyInfo>();
            foreach (PropertyInfo property in targetType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0)
                {
                    if (property.CanWrite)
                    {
                        propertyTable.Add(property.Name, property);
                    }
                    else
                    {
                        object[] customAttributes = property.GetCustomAttributes(typeof(SupportsDiagramCollectionUndoAttribute), false);
                        if (customAttributes != null && customAttributes.Length > 0)
                        {
                            SupportsDiagramCollectionUndoAttribute undoAttribute = customAttributes[0] as SupportsDiagramCollectionUndoAttribute;
                            if (undoAttribute != null && undoAttribute.SupportsUndo)
                            {
                                propertyTable.Add(property.Name, property);
                            }
                        }
                    }
                }
            }

            return propertyTable;
        }
        #endregion

        #region Class/Standard Implementation for Tracking Property Changes (i.e., Undo Support)

        /// <summary>
        /// Param for add, remove, replace and reset records; the length of Items sets the loop
        /// count in changeCollectionState.
        /// </summary>
        private class CollectionChangeInfo
        {
            public NotifyCollectionChangedAction Action;
            public object[] Items;
            public int Index;
        }
        /// <summary>
        /// Param for move records, holding the start indexes and the number of items moved.
        /// </summary>
        private class CollectionMoveInfo
        {
            public int OldIndex;
            public int NewIndex;
            public int Count;
        }
        /// <summary>
        /// Param for an edit inside one collection item, holding that item's own change record.
        /// </summary>
        private class CollectionItemChangeInfo
        {
            public ModelChangedEventArgs Args;
        }
        /// <summary>
        /// Shared by all instances of all derived types, keyed by concrete type and filled on first
        /// replay.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, PropertyInfo>> mTypeLookupTable = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// Maps each hooked collection to the property name its records use; it stays null until
        /// the first hook.
        /// </summary>
        private Dictionary<INotifyCollectionChanged, string> mHookedCollectionTable;

        #endregion


        #region Common Base Class code for INotifyPropertyChanged implementation

        //    Use this function to change any of your properties!
        //    Call this function to update any property because it calls the 
        //      PropertyChanged event, notifying clients when a property value has changed.
        //      Also, this allows undo/redo because it calls your function (ChangeDataValue) to 
        //      allow you to undo or redo this public property change and is recorded in the 
        //      transaction list.
        protected void ChangeProperty<T>(string propertyName, ref T property, T newValue)
        {
            //  Only change if they are different
            if (EqualityComparer<T>.Default.Equals(property, newValue) == false)
            {
                //  Remember the old value
                T oldProperty = property;

                //  Set the old property to the new property
                property = newValue;

                //  The property has changed, so notify all listeners
                this.OnPropertyChanged(propertyName, oldProperty, newValue);
            }
        }

        //  This will fire the INotifyPropertyChanged event and notify and listeners of the property changes
        protected void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            //  Construct a custom area of data to pass acrros the different layers
            ModelChangedEventArgs args = new ModelChangedEventArgs(propertyName, this, oldValue, newValue);

            //  Fire the event to tell the clients the property has changed
            OnPropertyChanged(args);
        }
        /// <summary>
        /// Raises PropertyChanged with the ModelChangedEventArgs itself, so a listener that casts
        /// back to it gets the old and new values and params needed for undo.
        /// </summary>
        protected virtual void OnPropertyChanged(ModelChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        //  Actual station for the event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region ICloneable Members

        /// <summary>
        /// Save and Load forward to the abstract SaveCore and LoadCore, which the derived classes
        /// shown override by calling the base first.
        /// </summary>
        void IDnaSerializable.Save(IDnaSerializationContext context)
        {
            this.SaveCore(context);
        }
        void IDnaSerializable.Load(IDnaDeserializationContext context)
        {
            this.LoadCore(context);
        }
        internal abstract void SaveCore(IDnaSerializationContext context);
        internal abstract void LoadCore(IDnaDeserializationContext context);

        object ICloneable.Clone()
        {
            return this.CloneCore();
        }
        /// <summary>
        /// Creates a fresh instance through a parameterless constructor of any visibility. It then
        /// writes this object to UTF-8 XML in memory and reads that XML into the new instance, so
        /// the copy gets exactly the state SaveCore writes.
        /// </summary>
        protected virtual object CloneCore()
        {
            ModelObject clone = GetType().GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                null,
                Type.EmptyTypes,
                null).Invoke(null) as ModelObject;
            // The exact-type check rejects an instance of a base or derived type.
            if (clone == null || clone.GetType() != this.GetType())
            {
                throw new InvalidOperationException("Cloning must return an instance of the same type that implements it.");
            }
            // PrepareClone runs before the XML is read, so a derived class can set up the copy
            // before LoadCore fills it.
            this.PrepareClone(clone);


            using (MemoryStream memStream = new MemoryStream())
            {
                XmlWriterSettings writerSettings = new XmlWriterSettings();
                writerSettings.Encoding = Encoding.UTF8;
                // CloseOutput false keeps the stream open when the writer is disposed. Disposing
                // the writer first flushes all the XML before the stream is rewound.
                writerSettings.CloseOutput = false;
                writerSettings.Indent = true;
                writerSettings.IndentChars = "\t";

                using (XmlWriter xWriter = XmlWriter.Create(memStream, writerSettings))
                {
                    DnaXmlSerializer xmlSerializer = new DnaXmlSerializer(xWriter, Guid.Empty);
                    xmlSerializer.WriteItem(this.GetType().Name, this);
                }

                memStream.Seek(0, SeekOrigin.Begin);

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // CloseInput false likewise leaves disposal of the stream to the outer using.
                readerSettings.CloseInput = false;

                using (XmlReader xReader = XmlReader.Create(memStream, readerSettings))
                {
                    DnaXmlDeserializer xmlDeserializer = new DnaXmlDeserializer(xReader);
                    xmlDeserializer.ReadItem(clone);
                }
            }

            return clone;
        }

        // to be implemented in derived classes to finish setting up the copy
        protected virtual void PrepareClone(ModelObject other)
        {

        }
        #endregion

    }
}
