/*
 * Stores a stored procedure's Parameter items in a CollectionBase list and adds lookup and removal
 * by name.
 */
using System;
using System.Collections;

namespace ZenneVo.Data
{
	/// <summary>
	/// Коллекция параметров хранимой процедуры.
	/// </summary>
	public class ParameterCollection : CollectionBase
	{
		#region Контекст

		public ParameterCollection()
		{
		}

		#endregion

		public int Add(Parameter item)
		{
			return base.List.Add(item);
		}

      /// <summary>
      /// Removes only the first parameter whose name matches. A name that is not found is ignored.
      /// </summary>
      public void Remove(string name)
      {
         Parameter prm = this.Find(name);
         if (prm != null)
         {
            base.List.Remove(prm);
         }
      }

      public Parameter this[int index]
      {
         get
         {
            return (Parameter)base.List[index];
         }
      }

      public Parameter Find(string name)
      {
         for (int i = 0; i < base.Count; i++)
         {
            Parameter prm = this[i];
            if (prm.Name == name)
            {
               return prm;
            }
         }

         return null;
      }

		/// <summary>
		/// Выполняет различные проверки в случае если объект будет добавлен
		/// в коллекцию.
		/// </summary>
		/// <param name="value">Проверяемый объект.</param>
		protected override void OnValidate(Object value)
		{
			base.OnValidate(value);

         // CollectionBase calls this before the list changes, so any value that is not a Parameter
         // is rejected.
         Parameter prm = value as Parameter;

			if (prm == null)
			{
				throw new ArgumentException("Only Parameter instances can be added to this collection.");
			}
      }
   }
}
