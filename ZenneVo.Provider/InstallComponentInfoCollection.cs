using System;

namespace ZenneVo.Provider
{
	[Serializable]
	public class InstallComponentInfoCollection : System.Collections.CollectionBase
	{
		public InstallComponentInfoCollection()
		{
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The item to be added</param>
		/// <returns>Returns the position in which the item was inserted.</returns>
		public int Add(InstallComponentInfo item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// Goes through Add so each item is still checked by OnValidate.
		/// </summary>
		public void AddRange(InstallComponentInfoCollection col)
		{
			// A null collection adds nothing instead of throwing.
			if (col == null)
			{
				return ;
			}
			for(int i=0 ; i<col.Count ; i++)
			{
				this.Add(col[i]);
			}
		}

		/// <summary>
		/// This is the item the Collection is based on.  Item is used as Collection[i].
		/// </summary>
		public InstallComponentInfo this[int index]
		{
			get
			{
				return (InstallComponentInfo)List[index];
			}
		}

		/// <summary>
		/// Returns the component with the specified name.
		/// </summary>
		public InstallComponentInfo Find(string name)
		{
			// Returns the first match only. Duplicate names are allowed, and the comparison is
			// case-sensitive.
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Name == name)
					return this[i];
			}
			// No match, or an empty collection, gives null.
			return null;
		}

		/// <summary>
		/// This method is called whenever an item is adding to the collection.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			// CollectionBase calls this before insert and set; the base call rejects null first.
			base.OnValidate(value);
			if(!(value is InstallComponentInfo))
				throw(new ArgumentException("Only InstallComponentInfo instances can be added to this collection."));
		}
	}
}
