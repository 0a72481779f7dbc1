using System.Configuration;

using ZenneVo.Provider;

namespace ZenneVo.Data
{
   /// <summary>
   /// Статические методы для управления классами данных.
   /// </summary>
   public class DataManager
   {
      /// <summary>
      /// Текущая конфигурация Data Manager.
      /// </summary>
      private static DataManagerConfiguration config_ = null;

      /// <summary>
      /// Запрещает создавать экземпляры класса.
      /// </summary>
      private DataManager()
      {
      }

      /// <summary>
      /// This runs once, on first use of the class. If it throws, the type stays unusable for the
      /// rest of the application domain.
      /// </summary>
      static DataManager()
      {
         config_ = DataManagerConfiguration.GetConfig();
         if (config_ == null)
         {
            // A missing or misnamed section surfaces as a TypeInitializationException wrapping
            // this exception.
            throw new ConfigurationException("Configuration file section 'ZenneVo.Data/DataManager' (case sensitive) could not be loaded");
         }
      }

      /// <summary>
      /// An enumerable collection of all the available class data providers
      /// listed in the configuration section.
      /// </summary>
      public static ProviderCollection Providers
      {
         get
         {
            return config_.Providers;
         }
      }
   }
}
