using System.Collections.Generic;
using System.Configuration;

namespace Telerik.Wiki.Configuration
{
   /// <summary>
   /// Gives access to the wiki configuration section ("telerik/wiki").
   /// </summary>
   public static class ConfigHelper
   {
      private static WikiConfigurationSection handler;

      /// <summary>
      /// Read once per AppDomain, like the providers the section names.
      /// </summary>
      public static WikiConfigurationSection Handler
      {
         get
         {
            if (handler == null)
            {
               handler = (WikiConfigurationSection)ConfigurationManager.GetSection("telerik/wiki");
            }
            return handler;
         }
      }
   }

   /// <summary>
   /// The wiki section: the default providers and the generic content providers that hold wikis.
   /// </summary>
   public class WikiConfigurationSection : ConfigurationSection
   {
      [ConfigurationProperty("defaultProvider", DefaultValue = "")]
      public string DefaultProvider
      {
         get { return (string)this["defaultProvider"]; }
      }

      [ConfigurationProperty("defaultContentProvider", DefaultValue = "")]
      public string DefaultContentProvider
      {
         get { return (string)this["defaultContentProvider"]; }
      }

      [ConfigurationProperty("genericContentProviders")]
      public GenericContentElementCollection GenericContentProviders
      {
         get { return (GenericContentElementCollection)this["genericContentProviders"]; }
      }
   }

   public class GenericContentElementCollection : ConfigurationElementCollection, IEnumerable<GenericContentElement>
   {
      protected override ConfigurationElement CreateNewElement()
      {
         return new GenericContentElement();
      }

      protected override object GetElementKey(ConfigurationElement element)
      {
         return ((GenericContentElement)element).ProviderName;
      }

      public new IEnumerator<GenericContentElement> GetEnumerator()
      {
         foreach (GenericContentElement element in (ConfigurationElementCollection)this)
         {
            yield return element;
         }
      }
   }

   /// <summary>
   /// A generic content provider that holds wikis, and the role whose rights anonymous visitors get.
   /// </summary>
   public class GenericContentElement : ConfigurationElement
   {
      [ConfigurationProperty("providerName", IsRequired = true, IsKey = true)]
      public string ProviderName
      {
         get { return (string)this["providerName"]; }
      }

      [ConfigurationProperty("anonymousRole", DefaultValue = "")]
      public string AnonymousRole
      {
         get { return (string)this["anonymousRole"]; }
      }
   }
}
