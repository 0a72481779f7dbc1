using System;

namespace ZenneVo.Provider
{
	[Serializable]
	public class InstallProviderInfoCollection : System.Collections.CollectionBase
	{
		public InstallProviderInfoCollection()
		{
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The item to be added</param>
		/// <returns>Returns the position in which the item was inserted.</returns>
		public int Add(InstallProviderInfo item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// This is the item the Collection is based on.  Item is used as Collection[i].
		/// </summary>
		public InstallProviderInfo this[int index]
		{
			get
			{
				return (InstallProviderInfo)List[index];
			}
		}

		/// <summary>
		/// Returns the provider with the specified name.
		/// </summary>
		public InstallProviderInfo Find(string name)
		{
			// Returns the first match only. Duplicate names are allowed, the comparison is
			// case-sensitive, and no match gives null.
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Name == name)
					return this[i];
			}
			return null;
		}

		/// <summary>
		/// This method is called whenever an item is adding to the collection.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			// CollectionBase calls this before insert and set; the base call rejects null before
			// the type check.
			base.OnValidate(value);
			if(!(value is InstallProviderInfo))
				throw(new ArgumentException("Only InstallProviderInfo instances can be added to this collection."));
		}
	}
}
