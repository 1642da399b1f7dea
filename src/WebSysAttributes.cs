/*
 * Description attributes that take a resource key and return the matching text from the wiki
 * module's resources.
 */
using System;
using System.ComponentModel;
using Telerik.Web;
using Telerik.Wiki.Resources;

namespace Telerik.Wiki
{
    /// <summary>
    /// Description attribute which reads its text from the wiki resources.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal class WebSysDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Set after the first lookup, so the resource is read only once and the localized text
        /// then replaces the key.
        /// </summary>
        private bool replaced;

        internal WebSysDescriptionAttribute(string key)
            : base(key)
        {
        }

        public override string Description
        {
            get
            {
                if (!replaced)
                {
                    replaced = true;
                    // Until this runs, base.Description holds the key; ResourceManager.GetString
                    // returns null for an unknown key, and that null then becomes the description.
                    DescriptionValue = Messages.ResourceManager.GetString(base.Description);
                }
                return base.Description;
            }
        }

        public override object TypeId
        {
            // Reporting DescriptionAttribute as the type id lets this attribute stand in for a
            // plain DescriptionAttribute wherever attributes are matched by TypeId.
            get { return typeof(DescriptionAttribute); }
        }
    }

    /// <summary>
    /// Embedded template attribute which reads its description from the wiki resources.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class WebSysTemplateAttribute : EmbeddedTemplateAttribute
    {
        public WebSysTemplateAttribute(string resourceName, string description, string defaultExternalPath, bool isFrontEnd, string lastModified)
            : base(resourceName, description, defaultExternalPath, isFrontEnd, lastModified)
        {
        }

        public override string Description
        {
            // The key is looked up again on every read, with no caching.
            get { return Messages.ResourceManager.GetString(base.Description); }
        }

        public override object TypeId
        {
            get { return typeof(EmbeddedTemplateAttribute); }
        }
    }
}
