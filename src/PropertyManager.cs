/*
 * Tracks up to 64 properties per object as bit masks of which are set and which are dirty, and
 * persists those masks alongside the object. Set and Reset update the bits and raise
 * PropertyChanging. Save and Load write or read one mask, so ShouldSerialize can choose properties
 * for the active serialization mode. For nested objects, containers walk their children with
 * ResolveNestedProperties, which writes level/index records into a binary stream and folds child
 * flags into the parent property's bit. RestorePropertyManagers later seeks each record by level
 * and index to load it back, and SaveContainer runs resolve, write and restore in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SysaVo.WinForms.Internal
{
  /// <summary>
  /// Mutable struct: holders keep it in a field and pass it by ref, as ContainerCollection does,
  /// because a copy gets its own masks.
  /// </summary>
  [CLSCompliant(false)]
  public struct PropertyManager
  {
    /// <summary>
    /// Bit i set means property i has a value; Get returns the default otherwise and Reset clears
    /// the bit.
    /// </summary>
    private UInt64 Changed;
    /// <summary>
    /// Bit i set means property i was set or reset since the last ResetDirty; untraced bits stay
    /// set after ResetDirty.
    /// </summary>
    private UInt64 Dirty;
    /// <summary>
    /// Mask loaded by Load and consulted by ShouldSerialize(IPersistReader); all ones means every
    /// property is read.
    /// </summary>
    private UInt64 CollectionItems;
    /// <summary>
    /// Bits for the indices passed as untraced; the constructor seeds every mask with them.
    /// </summary>
    private readonly UInt64 UntracedProperties;
    private readonly String[] PropertyNames;
    private EventHandler<PropertyManagerChangeEventArgs> PropertyChangingHandler;

    /// <summary>
    /// Indices must be 0 to 63, since C# masks a UInt64 shift count to six bits and index 64 would
    /// map to bit 0. Example: untraced {0, 2} gives 0b101 in all three masks.
    /// </summary>
    public PropertyManager(string[] propertyNames, int[] untracedProperties)
    {
      PropertyNames = propertyNames;

      UntracedProperties = 0;
      foreach (var index in untracedProperties)
        UntracedProperties |= (UInt64)1 << index;

      Changed = Dirty = CollectionItems = UntracedProperties;
      PropertyChangingHandler = null;
    }

    [CLSCompliant(false)]
    public void Save (IPersistWriter writer)
    {
      // Human-readable output carries no mask; Load matches this by treating every property as
      // present.
      if ((writer.Style & PersistableStyle.HumanReadable) != 0)
        return;
      // Version byte, which Load reads first.
      writer.Write((String)null, (Byte)1);
      // Set-properties mode writes Changed and every other mode writes Dirty.
      if (writer.SerializationType == SerializationType.SerializeSetProperties)
        writer.Write((String)null, Changed);
      else
        writer.Write((String)null, Dirty);
    }

    [CLSCompliant(false)]
    public void Load(IPersistReader reader)
    {
      if ((reader.Style & PersistableStyle.HumanReadable) != 0)
      {
        CollectionItems = UInt64.MaxValue;
        return;
      }
      Byte version = 1;
      // The mask is read only if the version byte is read; otherwise CollectionItems keeps its
      // previous value. Untraced bits are ORed in so those properties are always read.
      if (reader.Read((String)null, ref version))
      {
        reader.Read((String)null, ref CollectionItems);
        CollectionItems |= UntracedProperties;
      }
      // Compatibility mode reads every property, whatever the mask said.
      if (reader.SerializationType == SerializationType.CompatibilityMode)
        CollectionItems = UInt64.MaxValue;
    }

    /// <summary>
    /// The delegate runs only when the property is unset, so a costly default is built only when
    /// needed.
    /// </summary>
    public TV Get<TV>(TV memberValue, int index, GetValueDelegate<TV> defaultValue)
    {
      if (!IsSet(index))
        return defaultValue();

      return memberValue;
    }

    public TV Get<TV>(TV memberValue, int index, TV defaultValue)
    {
      if (!IsSet(index))
        return defaultValue;

      return memberValue;
    }

    /// <summary>
    /// Marks the property set and dirty before raising PropertyChanging, so handlers see the new
    /// bits; the sender is a boxed copy of this struct. Returns value so the caller can assign it
    /// in one expression.
    /// </summary>
    public TV Set<TV>(TV value, int index)
    {
      Set(index);
      if (PropertyChangingHandler != null)
        PropertyChangingHandler(this, new PropertyManagerChangeEventArgs<TV>(index, PropertyNames[index], value));
      return value;
    }

    /// <summary>
    /// Clears the set bit but marks the property dirty, so a reset still counts as a change for
    /// dirty serialization.
    /// </summary>
    public TV Reset<TV>(int index, TV value)
    {
      Reset(index);
      if (PropertyChangingHandler != null)
        PropertyChangingHandler(this, new PropertyManagerChangeEventArgs<TV>(index, PropertyNames[index], value));
      return value;
    }

    public void Set(int index)
    {
      var mask = (UInt64)1 << index;
      Changed |= mask;
      Dirty |= mask;
    }

    public void Reset(int index)
    {
      var mask = (UInt64)1 << index;
      Changed &= ~mask;
      Dirty |= mask;
    }

    /// <summary>
    /// Untraced bits remain set, which is why IsAnyDirty compares with UntracedProperties instead
    /// of zero.
    /// </summary>
    public void ResetDirty() { Dirty = UntracedProperties; }
    /// <summary>
    /// After this, dirty-mode serialization writes exactly the properties that are currently set.
    /// </summary>
    public void MakeSetDirty() { Dirty = Changed; }

    public Boolean IsSet (int index) { return (Changed & ((UInt64)1 << index)) != 0; }
    public Boolean IsDirty (int index) { return (Dirty & ((UInt64)1 << index)) != 0; }
    public Boolean IsAnySet { get { return Changed != 0; } }
    public Boolean IsAnyDirty { get { return Dirty != UntracedProperties; } }

    /// <summary>
    /// The child writes its nested records and reports its aggregate flags, which fold into the bit
    /// of the property holding it. Example: propertyIndex 3 with isDirty true ORs 8 into Dirty.
    /// </summary>
    public void ResolveChildProperties (BinaryWriter savedPropertyManagers, IPropertyManagerContainer child, Int32 propertyIndex, Int32 level, Int32 index, Boolean reverseOperations)
    {
      Boolean isSet, isDirty;
      child.ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isSet, out isDirty);
      var mask = (UInt64)1 << propertyIndex;
      if (isSet)
        Changed |= mask;
      if (isDirty)
        Dirty |= mask;
    }

    public void RestoreFromState (BinaryReader savedPropertyManagers, Int32 level, Int32 index)
    {
      if (SynchronizeReader(savedPropertyManagers, level, index))
        LoadState(savedPropertyManagers);
    }

    /// <summary>
    /// Each record is an 8-byte header (UInt16 level, UInt16 index, Int32 size) followed by size
    /// bytes. Skips records at deeper levels, or at the same level with smaller index, and stops at
    /// the first other record or at end. It then seeks back to that record's header. Example:
    /// seeking (1,2) over (1,0),(2,0),(1,2) skips two records and lands on the third; on a mismatch
    /// it returns false with the reader still on that record.
    /// </summary>
    public static Boolean SynchronizeReader(BinaryReader savedPropertyManagers, Int32 level, Int32 index)
    {
      // move the data pointer to the position for restoring the state of the property manager from its data
      if (savedPropertyManagers.BaseStream.Position == savedPropertyManagers.BaseStream.Length)
        return false;

      Int32 currentLevel, currentIndex, size;
      do
      {
        size = LoadStateHeader(savedPropertyManagers, out currentLevel, out currentIndex);
        savedPropertyManagers.BaseStream.Seek(size, SeekOrigin.Current);
        // Stopping at end of stream means no record follows, so the last record read is the only
        // one left to match.
      } while ((currentLevel > level || (currentLevel == level && currentIndex < index))
        && savedPropertyManagers.BaseStream.Position != savedPropertyManagers.BaseStream.Length);

      // Moves back past the payload and the 8-byte header just read; a 16-byte mask record moves
      // back 24 bytes.
      savedPropertyManagers.BaseStream.Seek(- (size + sizeof(UInt16) + sizeof(UInt16) + sizeof(Int32)), SeekOrigin.Current);
      return currentLevel == level && currentIndex == index;
    }

    /// <summary>
    /// Level and index are cast to UInt16, so values above 65535 truncate; dataSize tells readers
    /// how many bytes to skip.
    /// </summary>
    public static void SaveStateHeader(BinaryWriter savedPropertyManagers, Int32 level, Int32 index, Int32 dataSize)
    {
      savedPropertyManagers.Write((UInt16)level);
      savedPropertyManagers.Write((UInt16)index);
      savedPropertyManagers.Write(dataSize);
    }

    /// <summary>
    /// The payload is 16 bytes, Changed then Dirty, and LoadState reads them in the same order.
    /// </summary>
    public void SaveState (BinaryWriter savedPropertyManagers, Int32 level, Int32 index)
    {
      SaveStateHeader(savedPropertyManagers, level, index, sizeof(UInt64) + sizeof(UInt64));
      savedPropertyManagers.Write(Changed);
      savedPropertyManagers.Write(Dirty);
    }

    public static Int32 LoadStateHeader(BinaryReader savedPropertyManagers, out Int32 level, out Int32 index)
    {
      level = savedPropertyManagers.ReadUInt16();
      index = savedPropertyManagers.ReadUInt16();
      Int32 dataSize = savedPropertyManagers.ReadInt32();
      return dataSize;
    }

    /// <summary>
    /// Expects the reader on a record header, where SynchronizeReader leaves it; the header values
    /// are read only to advance past them.
    /// </summary>
    public void LoadState (BinaryReader savedPropertyManagers)
    {
      Int32 level, index;
      LoadStateHeader(savedPropertyManagers, out level, out index);
      Changed = savedPropertyManagers.ReadUInt64();
      Dirty = savedPropertyManagers.ReadUInt64();
    }

    /// <summary>
    /// The caller passes the payload size. Zero-size boundary records have no payload, and other
    /// unmatched sizes are neither read nor written. For a 16-byte record, the first value comes
    /// from newState and the two second values are ORed: 0b0101 and 0b0011 give 0b0111.
    /// </summary>
    public static void CombineStates (BinaryWriter combinedState, BinaryReader newState, BinaryReader savedState, Int32 dataSize)
    {
      if (dataSize == 0)
      {
        // we are on a boundary, nothing to combine
      }
      else if (dataSize == sizeof(UInt64) + sizeof(UInt64))
      {
        // we have property saved state to combine, presume this type of a record
        UInt64 saved1 = newState.ReadUInt64();
        UInt64 saved2 = newState.ReadUInt64();
        // This first value is read only to advance savedState.
        savedState.ReadUInt64();
        UInt64 new2 = savedState.ReadUInt64();
        UInt64 combined2 = saved2 | new2;
        UInt64 combined1 = saved1;
        combinedState.Write(combined1);
        combinedState.Write(combined2);
      }
    }

    public event EventHandler<PropertyManagerChangeEventArgs> PropertyChanging
    {
      // Lock-free add: retries whenever another thread replaced the delegate between the read and
      // CompareExchange, so no subscription is lost.
      add
      {
        EventHandler<PropertyManagerChangeEventArgs> a;
        EventHandler<PropertyManagerChangeEventArgs> b = PropertyChangingHandler;
        do
        {
          a = b;
          b = System.Threading.Interlocked.CompareExchange<EventHandler<PropertyManagerChangeEventArgs>>(ref PropertyChangingHandler, a + value, b);
        }
        while (!ReferenceEquals(a, b));
      }
      // Same retry loop as add, using delegate subtraction.
      remove
      {
        EventHandler<PropertyManagerChangeEventArgs> a;
        EventHandler<PropertyManagerChangeEventArgs> b = PropertyChangingHandler;
        do
        {
          a = b;
          b = System.Threading.Interlocked.CompareExchange<EventHandler<PropertyManagerChangeEventArgs>>(ref PropertyChangingHandler, a - value, b);
        }
        while (!ReferenceEquals(a, b));
      }
    }

    /// <summary>
    /// Decides on read whether a property's value is present, using the mask Load stored.
    /// </summary>
    public Boolean ShouldSerialize(IPersistReader reader, Int32 index)
    {
      if ((reader.Style & PersistableStyle.HumanReadable) != 0) return true;
      return (CollectionItems & ((UInt64)1 << index)) != 0;
    }

    /// <summary>
    /// Set mode writes only set properties and dirty mode only dirty ones; every other mode writes
    /// all of them.
    /// </summary>
    public Boolean ShouldSerialize(IPersistWriter writer, Int32 index)
    {
      switch (writer.SerializationType)
      {
      default:
        return true;
      case SerializationType.SerializeDirtyProperties:
        return IsDirty(index);
      case SerializationType.SerializeSetProperties:
        return IsSet(index);
      }
    }

    /// <summary>
    /// Resolves all nested managers into a fresh stream starting at level 0, index 0, then writes
    /// the container. It rewinds the stream and restores the managers from it; the returned stream
    /// is left wherever restoring stopped.
    /// </summary>
    public static MemoryStream SaveContainer(IPropertyManagerContainer container, IPersistWriter writer, bool reverseOperations)
    {
      var savedState = new MemoryStream();
      Boolean isAnyPropertySet, isAnyPropertyDirty;
      container.ResolveNestedProperties(new BinaryWriter(savedState), 0, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
      writer.WriteObject("Container", container, container.GetType());
      savedState.Position = 0;
      container.RestorePropertyManagers(new BinaryReader(savedState), 0, 0, reverseOperations);
      return savedState;
    }

    public delegate TV GetValueDelegate<TV>();

    /// <summary>
    /// Wraps an enumerable whose items must implement IPropertyManagerContainer, because the
    /// foreach casts throw InvalidCastException on any other item.
    /// </summary>
    public class CollectionContainer<TV> : IPropertyManagerContainer
    {
      private IEnumerable<TV> Collection;

      public CollectionContainer(IEnumerable<TV> collection)
      {
        Collection = collection;
      }

      public ContainerCollection PropertyManagers
      {
        // The items are containers themselves; the collection holds no property manager of its own.
        get { return null; }
      }

      /// <summary>
      /// Writes a zero-size boundary header for the collection itself, then numbers items 0, 1, 2
      /// at level + 1, so RestorePropertyManagers can find each one by the same pair. A null
      /// collection writes only the header and reports false for both flags.
      /// </summary>
      public void ResolveNestedProperties(BinaryWriter savedPropertyManagers, Int32 level, Int32 index, Boolean reverseOperations, out Boolean isAnyPropertySet, out Boolean isAnyPropertyDirty)
      {
        PropertyManager.SaveStateHeader(savedPropertyManagers, level, index, 0);
        isAnyPropertySet = isAnyPropertyDirty = false;
        if (Collection != null)
        {
          Int32 i = 0;
          foreach (IPropertyManagerContainer item in Collection)
          {
            Boolean isSet, isDirty;
            item.ResolveNestedProperties(savedPropertyManagers, level + 1, i++, reverseOperations, out isSet, out isDirty);
            isAnyPropertySet |= isSet;
            isAnyPropertyDirty |= isDirty;
          }
        }
      }

      public void RestorePropertyManagers(BinaryReader savedPropertyManagers, Int32 level, Int32 index, Boolean reverseOperations)
      {
        // If the boundary header is not found, none of the items are restored.
        if (!PropertyManager.SynchronizeReader(savedPropertyManagers, level, index))
          return;

        // Consumes the boundary header that SynchronizeReader left the reader on; since it
        // matched, the values read equal level and index.
        PropertyManager.LoadStateHeader(savedPropertyManagers, out level, out index);
        if (Collection != null)
        {
          Int32 i = 0;
          foreach (IPropertyManagerContainer item in Collection)
          {
            item.RestorePropertyManagers(savedPropertyManagers, level + 1, i++, reverseOperations);
          }
        }
      }

      public void ResetDirty()
      {
        if (Collection == null)
          return;
        // A collection that is itself a container is reset before its items.
        var container = Collection as IPropertyManagerContainer;
        if (container != null)
          container.ResetDirty();
        foreach (IPropertyManagerContainer item in Collection)
          item.ResetDirty();
      }

      public void MakeSetDirty()
      {
        if (Collection == null)
          return;
        var container = Collection as IPropertyManagerContainer;
        if (container != null)
          container.MakeSetDirty();
        foreach (IPropertyManagerContainer item in Collection)
          item.MakeSetDirty();
      }
    }

    /// <summary>
    /// Fixed-capacity list of child containers, each paired with the property index that holds it;
    /// Add throws IndexOutOfRangeException past the constructor's count.
    /// </summary>
    public class ContainerCollection
    {
      private KeyValuePair<Int32, IPropertyManagerContainer>[] Containers;
      private Int32 Count;

      public ContainerCollection (Int32 count)
      {
        Containers = new KeyValuePair<Int32, IPropertyManagerContainer>[count];
        Count = 0;
      }

      public void Add (IPropertyManagerContainer container, Int32 propertyIndex)
      {
        Containers[Count++] = new KeyValuePair<Int32, IPropertyManagerContainer>(propertyIndex, container);
      }

      /// <summary>
      /// Unfilled slots hold default pairs with a null Value; they are skipped but still advance
      /// index, so record indices follow slot positions. The manager is passed by ref so folded-in
      /// bits reach the owner's field, and level passes unchanged to children.
      /// </summary>
      public void ResolveNestedProperties (ref PropertyManager propertyManager, BinaryWriter savedPropertyManagers, Int32 level, Int32 index, Boolean reverseOperations, ref Boolean isAnyPropertySet, ref Boolean isAnyPropertyDirty)
      {
        foreach (var item in Containers)
        {
          if (item.Value != null)
            propertyManager.ResolveChildProperties(savedPropertyManagers, item.Value, item.Key, level, index, reverseOperations);
          index++;
        }
        isAnyPropertySet |= propertyManager.IsAnySet;
        isAnyPropertyDirty |= propertyManager.IsAnyDirty;
      }

      /// <summary>
      /// Uses the same slot numbering as ResolveNestedProperties, so each child finds its own
      /// record.
      /// </summary>
      public void RestorePropertyManagers (ref PropertyManager propertyManager, BinaryReader savedPropertyManagers, Int32 level, Int32 index, Boolean reverseOperations)
      {
        foreach (var item in Containers)
        {
          if (item.Value != null)
            item.Value.RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
          index++;
        }
      }

      /// <summary>
      /// Resets the owner's manager and then each child, which recurses down the whole tree.
      /// </summary>
      public void ResetDirty (ref PropertyManager propertyManager)
      {
        propertyManager.ResetDirty();
        foreach (var item in Containers)
        {
          if (item.Value == null)
            continue;
          item.Value.ResetDirty();
        }
      }

      public void MakeSetDirty(ref PropertyManager propertyManager)
      {
        propertyManager.MakeSetDirty();
        foreach (var item in Containers)
        {
          if (item.Value == null)
            continue;
          item.Value.MakeSetDirty();
        }
      }
    }
  }
}
