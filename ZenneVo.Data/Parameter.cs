using System;
using System.Data;

namespace ZenneVo.Data
{
   /// <summary>
   /// Представляет параметр, используемый хранимой процедурой.
   /// </summary>
   public class Parameter : ICloneable
   {
      // Имя параметра процедуры. Форматно-связанное отображение имени
      // достигается с помощью FormatParameterName.
      private string name_ = string.Empty;
      // Тип значения параметра
      private DbType type_ = DbType.AnsiString;
      // Направление параметра
      private ParameterDirection direction_ = ParameterDirection.Input;
      // Размер в случае, если тип значения ссылочный (например, строка)
      private int size_ = 0;
      // Имеет ли параметр NULL-значение
      private bool nullable_ = true;
      // Объект-значение параметра
      private object value_ = null;

      /// <summary>
      /// Инициализирует новый экземпляр.
      /// </summary>
      /// <param name="name">Имя параметра процедуры</param>
      /// <param name="type">Тип значения параметра</param>
      /// <param name="direction">Направление параметра</param>
      /// <param name="size">Размер в случае, если тип значения ссылочный 
      /// (например, строка).</param>
      /// <param name="nullable">Имеет ли параметр NULL-значения.</param>
      public Parameter(string name, DbType type, 
         ParameterDirection direction, int size, bool nullable)
      {
         name_ = name;
         type_ = type;
         direction_ = direction;
         size_ = size;
         nullable_ = nullable;
      }

      /// <summary>
      /// Input direction with the given size and nullability.
      /// </summary>
      public Parameter(string name, DbType type, int size, bool nullable)
         : this(name, type, ParameterDirection.Input, size, nullable)
      {
      }

      /// <summary>
      /// Size 0, for types that need no length.
      /// </summary>
      public Parameter(string name, DbType type, bool nullable)
         : this(name, type, ParameterDirection.Input, 0, nullable)
      {
      }

      /// <summary>
      /// Non-nullable, unlike the field default of true, which only the private constructor keeps.
      /// </summary>
      public Parameter(string name, DbType type, int size)
         : this(name, type, ParameterDirection.Input, size, false)
      {
      }

      /// <summary>
      /// Input, size 0, non-nullable.
      /// </summary>
      public Parameter(string name, DbType type)
         : this(name, type, ParameterDirection.Input, 0, false)
      {
      }

      /// <summary>
      /// Инициализирует новый экземпляр, используя значения по умолчанию.
      /// </summary>
      private Parameter()
      {
      }

      /// <summary>
      /// Устанавливает или возвращает имя параметра процедуры.
      /// </summary>
      public string Name
      {
         get
         {
            return name_;
         }
         set
         {
            name_ = value;
         }
      }

      /// <summary>
      /// Устанавливает или возвращает тип значения параметра.
      /// </summary>
      public DbType Type
      {
         get
         {
            return type_;
         }
         set
         {
            type_ = value;
         }
      }

      /// <summary>
      /// Устанавливает или возвращает направление параметра.
      /// </summary>
      public ParameterDirection Direction
      {
         get
         {
            return direction_;
         }
         set
         {
            direction_ = value;
         }
      }

      /// <summary>
      /// Устанавливает или возвращает размер в случае, если тип 
      /// значения параметра ссылочный (например, строка).
      /// </summary>
      public int Size
      {
         get
         {
            return size_;
         }
         set
         {
            size_ = value;
         }
      }

      /// <summary>
      /// Устанавливает или возвращает признак того, что параметр - 
      /// может содержать NULL-значение.
      /// </summary>
      public bool Nullable
      {
         get
         {
            return nullable_;
         }
         set
         {
            nullable_ = value;
         }
      }

      /// <summary>
      /// Устанавливает или возвращает объект-значение параметра.
      /// </summary>
      public object Value
      {
         get
         {
            return value_;
         }
         set
         {
            value_ = value;
         }
      }

      #region ICloneable Members

      object ICloneable.Clone()
      {
         return this.Clone();
      }
      /// <summary>
      /// Создает копию текущего экземпляра.
      /// </summary>
      public Parameter Clone()
      {
         // The private constructor's defaults are all overwritten below, so the clone depends only
         // on this instance.
         Parameter clone = new Parameter();
         clone.name_ = name_;
         clone.type_ = type_;
         clone.size_ = size_;
         clone.direction_ = direction_;
         clone.nullable_ = nullable_;
         // Shallow copy: a reference-type Value is shared by the original and the clone, so
         // changing that object affects both.
         clone.value_ = value_;

         return clone;
      }

      #endregion
   }
}
