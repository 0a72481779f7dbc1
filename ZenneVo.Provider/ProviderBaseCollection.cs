namespace ZenneVo.Provider
{
  using System;
  using System.Collections;

  /// <summary>
  /// Used to contain providers of a specific base-provider type
  /// </summary>
  public class ProviderBaseCollection : CollectionBase
  {
    /// <summary>
    /// Creates instance of the ProviderBaseCollection class. 
    /// </summary>
    public ProviderBaseCollection( )
    {}

    /// <summary>
    /// Adds a provider to the collection.
    /// </summary>
    /// <param name="item">The provider to be added to the collection.</param> 
    /// <returns>The position into which the new element was inserted.</returns>
    public int Add(ProviderBase item) 
    {
      return List.Add(item); 
    }
    
    /// <summary>
    /// Gets the provider at the specified index.
    /// </summary>
    public ProviderBase this[int index] 
    {
      get { return (ProviderBase) List[index]; }
    }

    /// <summary>
    /// Returns provider from the collection by name
    /// </summary>
    /// <param name="name">Provider name</param>
    /// <returns>ProviderBase object</returns>
    public ProviderBase Find(string name)
    {
      for (int i = 0; i < Count ; i++)
      {
        // Case-sensitive ordinal comparison; the first match wins when names repeat.
        if (this[i].Name == name)
        { return this[i]; }
      }

      // Null when no provider has that name, including on an empty collection.
      return null; 
    }

    /// <summary>
    /// Removes provider from the collection by name
    /// </summary>
    /// <param name="name">Provider name</param>
    public void Remove(string name)
    {
      // Walks backwards so RemoveAt does not shift items not yet checked; every provider with a
      // matching name is removed, not just the first.
      for (int i = Count - 1; i >= 0 ; i--)
      {
        if (this[i].Name == name)
        { List.RemoveAt(i); }
      }
    }

    /// <summary>
    /// Ensures that the type of the element inserted is valid.
    /// </summary>
    /// <param name="value">The type of the object to ensure.</param>
    protected override void OnValidate(object value)
    {
      // The base check rejects null before the type test runs.
      base.OnValidate(value);
      ProviderBase t = value as ProviderBase;
      if (t == null)
      {
        throw new ArgumentException(
          "Only ProviderBase items can be added to the collection.");
      }
    }
  }
}
