using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data.Common;
using App.Messaging;

namespace System.Data.CData.DrabeDex {
  /// <summary>
  /// Represents a collection of parameters relevant to a GMOMakeShopCommand as well as their respective mappings to columns in a DataSet.
  /// </summary>
  public class GMOMakeShopParameterCollection : ParameterCollectionBase {
    /// <summary>
    /// Keyed by ParameterName, so adding a second parameter with the same name throws
    /// ArgumentException.
    /// </summary>
    private KeyedCollection<String, GMOMakeShopParameter> _parameters = new MyCollection();

    // Implementation of abstract DbParameterCollection methods
    override public int Count {
      get { return _parameters.Count; }
    }

    override public bool IsFixedSize {
      get { return false; }
    }

    override public bool IsReadOnly {
      get { return false; }
    }

    override public bool IsSynchronized {
      get { return false; }
    }

    override public Object SyncRoot {
      get { return null; }
    }

    public new GMOMakeShopParameter this[String name] {
      get { return (GMOMakeShopParameter)GetParameter(name); }
      set { SetParameter(name, value); }
    }

    public new GMOMakeShopParameter this[int index] {
      get { return (GMOMakeShopParameter)GetParameter(index); }
      set { SetParameter(index, value); }
    }

    /// <summary>
    /// Add a new provider parameter instance to the collection.
    /// </summary>
    override public int Add(Object gmomakeshopParameter) {
      GMOMakeShopParameter parameter = (GMOMakeShopParameter)gmomakeshopParameter;
      _parameters.Add(parameter);
      // Items always append, so the new index is the last one.
      return Count - 1;
    }

    /// <summary>
    /// Create a new provider parameter instance and add it to the collection.
    /// </summary>
    public GMOMakeShopParameter Add(String name) {
      // Value starts null; set it before executing.
      GMOMakeShopParameter parameter = new GMOMakeShopParameter(name, null);
      Add(parameter);
      return parameter;
    }

    /// <summary>
    /// Create a new provider parameter instance and add it to the collection.
    /// </summary>
    public GMOMakeShopParameter Add(String name, string sourceColumn) {
      // Object type lets the value decide the type when the adapter fills it from the source
      // column.
      GMOMakeShopParameter parameter = new GMOMakeShopParameter(name, System.Data.DbType.Object, sourceColumn);
      Add(parameter);
      return parameter;
    }

    /// <summary>
    /// Create a new provider parameter instance with a value and add it to the collection.
    /// </summary>
    public GMOMakeShopParameter Add(String name, Object value) {
      GMOMakeShopParameter parameter = new GMOMakeShopParameter(name, value);
      Add(parameter);
      return parameter;
    }

    /// <summary>
    /// Create and add a new provider parameter instance to the collection with a parameter name and an  associated value to add to the GMOMakeShopParameter.Value property.
    /// </summary>
    public GMOMakeShopParameter AddWithValue(String name, Object value) {
      // Same as Add(name, value); kept to match the usual ADO.NET name.
      GMOMakeShopParameter parameter = new GMOMakeShopParameter(name, value);
      Add(parameter);
      return parameter;
    }

    /// <summary>
    /// Create a new provider parameter instance and add it to the collection.
    /// </summary>
    public GMOMakeShopParameter Add(String name, DbType dbType) {
      GMOMakeShopParameter parameter = new GMOMakeShopParameter(name, dbType);
      Add(parameter);
      return parameter;
    }

    /// <summary>
    /// Create a new provider parameter instance and add it to the collection.
    /// </summary>
    public GMOMakeShopParameter Add(String name, DbType dbType, int size) {
      GMOMakeShopParameter parameter = new GMOMakeShopParameter(name, dbType, size);
      Add(parameter);
      return parameter;
    }

    /// <summary>
    /// Create and add a new provider parameter instance to the collection with the parameter name, the DbType of the parameter, the size of the parameter, and the source column name for use by the GMOMakeShopDataAdapter.Update(System.Data.DataSet) method.
    /// </summary>
    public GMOMakeShopParameter Add(String name, DbType dbType, int size, String sourceColumn) {
      GMOMakeShopParameter parameter = new GMOMakeShopParameter(name, dbType, size, sourceColumn);
      Add(parameter);
      return parameter;
    }

    /// <summary>
    /// Add an array of values to the end of the GMOMakeShopParameterCollection.
    /// </summary>
    override public void AddRange(Array values) {
      // Every element must be a GMOMakeShopParameter or the cast throws; items added before a
      // failure stay in the collection.
      foreach (GMOMakeShopParameter gmomakeshopParameter in values) {
        _parameters.Add(gmomakeshopParameter);
      }
    }

    /// <summary>
    /// Clears the contents of the GMOMakeShopParameterCollection.
    /// </summary>
    override public void Clear() {
      _parameters.Clear();
    }

    /// <summary>
    /// Indicates whether the specified GMOMakeShopParameter exists in the collection.
    /// </summary>
    public override bool Contains(String value) {
      // Matches by parameter name through the key, unlike the object overload.
      return _parameters.Contains(value);
    }

    /// <summary>
    /// Indicates whether the specified GMOMakeShopParameter exists in the collection.
    /// </summary>
    override public bool Contains(Object value) {
      // Matches by reference only, so an equal but distinct parameter is not found.
      foreach (object o in _parameters) {
        if (value == o) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Copies GMOMakeShopParameter objects from the GMOMakeShopParameterCollection to the specified array and copies items to the array starting at a particular index of the given array.
    /// </summary>
    override public void CopyTo(Array array, int index) {
      // Copies from position index of the array; an array too short for Count plus index throws
      // from SetValue.
      for (int i = 0; i < Count && i < (index + array.Length); ++i) {
        array.SetValue(this[i], i + index);
      }
    }

    /// <summary>
    /// Returns an enumerable type that contains the contents of this object.
    /// </summary>
    public override IEnumerator GetEnumerator() {
      return _parameters.GetEnumerator();
    }

    /// <summary>
    /// Gets a GMOMakeShopParameter from the GMOMakeShopParameterCollection with the specified name.
    /// </summary>
    override protected DbParameter GetParameter(String parameterName) {
      // An unknown name throws KeyNotFoundException rather than returning null.
      GMOMakeShopParameter parameter = _parameters[parameterName];
      return parameter;
    }

    /// <summary>
    /// Gets the GMOMakeShopParameter located at the specified index in the GMOMakeShopParameterCollection.
    /// </summary>
    override protected DbParameter GetParameter(int index) {
      GMOMakeShopParameter parameter = _parameters[index];
      return parameter;
    }

    /// <summary>
    /// Returns the index of a GMOMakeShopParameter in a GMOMakeShopParameterCollection with a given name.
    /// </summary>
    override public int IndexOf(String parameterName) {
      // Linear ordinal comparison; returns -1 when absent.
      for (int index = 0; index < Count; ++index) {
        if (_parameters[index].ParameterName == parameterName) {
          return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// Returns the index of a GMOMakeShopParameter in a GMOMakeShopParameterCollection.
    /// </summary>
    override public int IndexOf(Object value) {
      return _parameters.IndexOf((GMOMakeShopParameter)value);
    }

    /// <summary>
    /// Inserts a GMOMakeShopParameter into a GMOMakeShopParameterCollection at a specified index.
    /// </summary>
    override public void Insert(int index, Object value) {
      _parameters.Insert(index, (GMOMakeShopParameter)value);
    }

    /// <summary>
    /// Removes the specified GMOMakeShopParameter from the GMOMakeShopParameterCollection.
    /// </summary>
    override public void Remove(Object value) {
      _parameters.Remove((GMOMakeShopParameter)value);
    }

    override public void RemoveAt(String parameterName) {
      // An unknown name gives -1 and RemoveAt throws ArgumentOutOfRangeException.
      _parameters.RemoveAt(IndexOf(parameterName));
    }
    /// <summary>
    /// Removes the GMOMakeShopParameter at the specified index from the GMOMakeShopParameterCollection.
    /// </summary>
    override public void RemoveAt(int index) {
      _parameters.RemoveAt(index);
    }

    /// <summary>
    /// Replaces a parameter with that name in place; when none exists index is -1 and Insert
    /// throws.
    /// </summary>
    override protected void SetParameter(String parameterName, DbParameter value) {
      int index = IndexOf(parameterName);
      if (index >= 0) {
        _parameters.RemoveAt(index);
      }
      Insert(index, value);
    }
    /// <summary>
    /// Sets the GMOMakeShopParameter at the specified index from the GMOMakeShopParameterCollection.
    /// </summary>
    override protected void SetParameter(int index, DbParameter value) {
      // Replacing by index also updates the key lookup to the new parameter's name.
      _parameters[index] = (GMOMakeShopParameter)value;
    }

    private sealed class MyCollection : KeyedCollection<String, GMOMakeShopParameter> {
      protected override string GetKeyForItem(GMOMakeShopParameter item) {
        // The key is read when the item is added; renaming a parameter afterwards leaves the
        // lookup on the old name.
        return item.ParameterName;
      }
    }
  }
}
