using System.Configuration;

using ZenneVo.Provider;

namespace ZenneVo.Data
{
   /// <summary>
   /// The DataManagerConfiguration is used to configure the
   /// DataManager component of the ZenneVo Data.  It uses the
   /// ProviderConfiguration class (inherited from) to read and init the
   /// class data providers for use with the component.
   /// </summary>
   public class DataManagerConfiguration : ProviderConfiguration
	{
		/// <summary>
      /// Инициализирует открытый экземпляр класса <see cref="DataManagerConfiguration"/>.
		/// </summary>
      public DataManagerConfiguration()
		{
		}

		/// <summary>
      /// Извлекает реальный контент из <see cref="DataManagerConfiguration"/>.
		/// </summary>
		/// <returns>
      /// Новый экземпляр класса <see cref="DataManagerConfiguration"/>.
		/// </returns>
      public static DataManagerConfiguration GetConfig()
		{
			// Returns null when the section is missing. A section whose handler yields another
			// type makes the cast throw InvalidCastException.
			return (DataManagerConfiguration) ConfigurationSettings.GetConfig("ZenneVo.Data/DataManager");
		}
	}
}
