using System;

namespace ZenneVo.Data
{
   /// <summary>
   /// Представляет описания хранимой процедуры.
   /// </summary>
   public class Procedure : ICloneable
   {
      // Полное имя хранимой процедуры. Для SQL-получения она может быть
      // имя_БД.имя_владельца.имя_хран._проц. Для Oracle - имя_владельца.имя_хран._проц.
      private string name_ = string.Empty;
      private ParameterCollection parameters_ = null;

      /// <summary>
      /// The collection is created here, so Parameters is never null.
      /// </summary>
      public Procedure()
      {
         parameters_ = new ParameterCollection();
      }

      public Procedure(string name) : this()
      {
         name_ = name;
      }

      /// <summary>
      /// Устанавливает или возвращает имя хранимой процедуры.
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
      /// Возвращает параметры хранимой процедуры.
      /// </summary>
      public ParameterCollection Parameters
      {
         get
         {
            return parameters_;
         }
      }

      #region ICloneable Members

      /// <summary>
      /// Forwards to the typed Clone so both entry points behave the same.
      /// </summary>
      object ICloneable.Clone()
      {
         return this.Clone();
      }
      /// <summary>
      /// Gives the copy its own collection, so adding or removing parameters on one procedure never
      /// changes the other.
      /// </summary>
      public Procedure Clone()
      {
         Procedure clone = new Procedure();
         clone.name_ = name_;

         for (int i = 0; i < parameters_.Count; i++)
         {
            // Each parameter is copied through its own Clone rather than shared by reference.
            clone.parameters_.Add(parameters_[i].Clone());
         }

         return clone;
      }
      #endregion
   }
}
