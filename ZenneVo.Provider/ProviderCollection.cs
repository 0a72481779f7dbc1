using System; 
using System.Collections; 

namespace ZenneVo.Provider 

{ 
  /// <summary> 
  /// Represents a collection of providers. 
  /// </summary> 
  public class ProviderCollection : ICollection 
  { 
    /// <summary> 
    /// Default constructor; initalises the Hashtable and the providers object. 
    /// </summary> 
    public ProviderCollection() 
    { 
      // Two structures are kept in step: _providers holds providers in insertion order, and
      // _indexValues maps each name to its position in that list. Every change must update both.
      _indexValues = new Hashtable(10); 
      _providers = new ArrayList(); 
    } 

    private ProviderCollection(Hashtable indexValues, ArrayList providers) 
    { 
      // Wraps the given containers as they are.
      _indexValues = indexValues; 
      _providers = providers; 
    } 

    /// <summary> 
    /// Gets/sets the provider which is used by default 
    /// </summary> 
    public Provider Default 
    { 
      get 
      { 
        if (Count == 0) 
        { 
          return null; 
        } 
        else 
        { 
          // The default is stored by name. If that name is not present, the first provider is
          // returned instead.
          Provider provider = this[defaultProvider_]; 

          if (provider == null) 
          { 
            return this[0]; 
          } 
          else 
          { 
            return provider; 
          } 
        } 
      } 

      set 
      { 
        if (value == null) 
        { 
          // Clearing the name makes the getter fall back to the first provider.
          defaultProvider_ = String.Empty; 
        } 
        else 
        { 
          defaultProvider_ = value.Name; 
        } 
      } 
    } 

    /// <summary> 
    /// Number of providers in collection 
    /// </summary> 
    public int Count 
    { 
      get 
      { 
        return _providers.Count;
      } 
    } 

    /// <summary> 
    /// Always returns false to declare this collection NOT thread safe. 
    /// </summary> 
    public bool IsSynchronized 
    { 
      get 
      { 
        // Callers that share the collection across threads must lock SyncRoot themselves.
        return false; 
      } 
    } 

    /// <summary> 
    /// Gets provider by its name 
    /// </summary> 
    public Provider this[string name] 
    { 
      get 
      { 
        // A missing name yields null here, not an exception. A null name makes Hashtable throw
        // ArgumentNullException.
        object index = _indexValues[name]; 
        if (index == null) 
        { 
          return null; 
        } 

        int indexVal = (int)index; 
        if (indexVal > _providers.Count) 
        { 
          return null; 
        } 

        return (Provider) _providers[indexVal];
      } 
    } 

    /// <summary> 
    /// Returns provider by its index in collection. 
    /// </summary> 
    public Provider this[int index] 
    { 
      get 
      { 
        // Unlike the name indexer, an out-of-range position throws ArgumentOutOfRangeException.
        return (Provider) _providers[index]; 
      } 
    } 

    /// <summary> 
    /// Adds new provider 
    /// </summary> 
    public virtual void Add(Provider provider) 
    { 
      if (_readOnly) 
      { 
        throw new NotSupportedException("Adding providers to readOnly provider collection is not allowed"); 
      } 

      if (provider == null) 
      { 
        throw new ArgumentNullException("Can't add a null provider to provider collection"); 
      } 

      if (provider.Name == null || provider.Name.Length < 1) 
      { 
        throw new ArgumentException("Provider name must be greater than 1 character in length"); 
      } 

      // The list is appended first to learn the position. Hashtable.Add throws ArgumentException
      // on a duplicate name, and the just-appended entry is then removed so both structures stay
      // in step.
      int addIndex = _providers.Add(provider); 
      try 
      { 
        _indexValues.Add(provider.Name, addIndex); 
      } 
      catch (Exception) 
      { 
        _providers.RemoveAt(addIndex); 
        throw; 
      } 
    } 

    /// <summary> 
    /// Clears the collection 
    /// </summary> 
    public void Clear() 
    { 
      if (_readOnly) 
      { 
        throw new NotSupportedException("Unable to clear read only provider collection"); 
      } 
      // defaultProvider_ survives a clear, so adding a provider with that name later makes it the
      // default again.
      _indexValues.Clear(); 
      _providers.Clear(); 
    } 

    /// <summary> 
    /// Copies provider of this collection to an array 
    /// </summary> 
    public void CopyTo(Provider[] array, int index) 
    { 
      _providers.CopyTo(array, index); 
    } 

    /// <summary> 
    /// Returns collection enumeraotr 
    /// </summary> 
    public IEnumerator GetEnumerator() 
    { 
      // The ArrayList enumerator throws InvalidOperationException if the collection changes during
      // enumeration.
      return _providers.GetEnumerator(); 
    } 

    /// <summary> 
    /// Removes provider from the collection by its key name 
    /// </summary> 
    public void Remove(string name) 
    { 
      if (_readOnly) 
      { 
        throw new NotSupportedException("Unable to remove items from read only providers collection"); 
      } 

      object indexObject = _indexValues[name]; 
      if (indexObject == null) 
      { 
        throw new ArgumentException("Provider not found in collection"); 
      } 

      int index = (int)indexObject; 
      if (index >= _indexValues.Count) 
      { 
        throw new ArgumentException("Index value is greater than collection item count"); 
      } 

      // Removing from the list shifts every later provider down one slot. Example: a, b, c at 0,
      // 1, 2. Removing b moves c to 1, so its mapped index must drop from 2 to 1.
      _providers.RemoveAt(index); 
      _indexValues.Remove(name); 

      // We also need to fix our _index values. 

      ArrayList keysToModify = new ArrayList(); 

      // Keys are collected first because a Hashtable cannot be modified while it is enumerated.
      foreach (DictionaryEntry obj in _indexValues) 
      { 
        if ((int)obj.Value > index) 
        { 
          keysToModify.Add(obj.Key); 
        } 
      } 

      foreach (string key in keysToModify) 
      { 
        _indexValues[key] = (int)_indexValues[key] - 1; 
      } 
    } 

    /// <summary> 
    /// Method of the System.Collections.ICollection, see MSDN for more info. 
    /// </summary> 
    void ICollection.CopyTo(System.Array array, int index) 
    { 
      _providers.CopyTo(array, index); 
    } 

    /// <summary> 
    /// Sets the collection to readonly state 
    /// </summary> 
    public void SetReadOnly() 
    { 
      if (_readOnly) 
      { 
        return; 
      } 

      // There is no way back to a writable state.
      _readOnly = true; 
    } 

    /// <summary> 
    /// Getter to the SyncRoot of this ICollection. Not used, returns a reference to this 
    /// collection. 
    /// </summary> 
    public object SyncRoot 
    { 
      get 
      { 
        return this; 
      } 
    }    //SyncRoot 

    private Hashtable _indexValues; 
    private ArrayList _providers; 
    private bool      _readOnly; 
    private string    defaultProvider_ = String.Empty; 
  }    //class ProviderCollection 
}    //namespace ZenneVo.Provider
