using System.Data;
using System.Collections;

namespace ZenneVo.Data
{
   /// <summary>
   /// Создает объекты из записей данных.
   /// </summary>
   public interface IDataFactory
   {
      /// <summary>
      /// Builds objects from the current record and adds them to target.
      /// </summary>
      void CreateItem(IList target, IDataRecord record);
   }
}
