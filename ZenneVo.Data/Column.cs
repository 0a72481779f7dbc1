using System;
using System.Data;

namespace ZenneVo.Data
{
   /// <summary>
   /// Представляет поле записи.
   /// </summary>
	public class Column
	{
      private string name_;
      private DbType type_;
      private bool nullable_;

		#region Контекст
		/// <summary>
		/// Инициализирует новый экземпляр.
		/// </summary>
		/// <param name="name">Колонка.</param>
      public Column(string name, DbType type, bool nullable)
      {
         // The name is trimmed of surrounding whitespace, so " Id " is stored as "Id". A null name
         // throws here.
         this.name_ = name.Trim();
         type_ = type;
         nullable_ = nullable;
      }
		/// <summary>
		/// Инициализирует новый экземпляр.
		/// </summary>
		/// <param name="name">Колонка.</param>
      public Column(string name, DbType type)
         : this(name, type, false)
      {
      }

		#endregion

      /// <summary>
      /// Доступ только для чтения к полю name_.
      /// </summary>
      public string Name
      {
         get
         {
            return name_;
         }
      }

      /// <summary>
      /// Доступ для чтения к полю type_.
      /// </summary>
      public DbType Type
      {
         get
         {
            return type_;
         }
      }

      /// <summary>
      /// This is false unless the three-argument constructor was given true.
      /// </summary>
      public bool IsNullable
      {
         get
         {
            return nullable_;
         }
      }
   }
}
