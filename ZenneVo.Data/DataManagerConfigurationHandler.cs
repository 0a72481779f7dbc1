using System.Configuration;
using System.Xml;

namespace ZenneVo.Data
{
   /// <summary>
   /// Реализует типовый обработчик конфигурации
   /// для работы поставщиков данных.
   /// </summary>
   public class DataManagerConfigurationHandler : IConfigurationSectionHandler
   {
      /// <summary>
      /// Создает объект конфигурации раздела.
      /// </summary>
      /// <param name="parent">Родительская конфигурация. В текущей реализации
      /// не анализируется.</param>
      /// <param name="context">Контекст конфигурации. В текущей реализации
      /// не анализируется.</param>
      /// <param name="node">Элемент конфигурации, соответствующего разделу.</param>
      /// <returns>Конфигурация раздела.</returns>
      public virtual object Create(object parent, object context, XmlNode node)
      {
         // Parent and context are ignored, so settings inherited from higher configuration levels
         // are never merged. Only this node is read.
         DataManagerConfiguration config = new DataManagerConfiguration();
         config.LoadFromXml(node);
         return config;
      }
   }
}
