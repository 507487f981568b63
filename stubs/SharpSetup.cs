// Plain stand-in of the SharpSetup installer framework, which no registry serves: only the members
// that the IISCompatibility plug-in calls. The host creates a PrerequisiteConfiguration and hands it
// to the prerequisite, which then reads its translations and serializes through it.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SharpSetup.Base;
using SharpSetup.Prerequisites;
using SharpSetup.Prerequisites.Base;
using SharpSetup.UniversalInstaller;

namespace SharpSetup.Base
{
    public enum PrerequisiteStatusType
    {
        Installed,
        NotInstalled,
        NotAvailable
    }

    public class PrerequisiteStatus
    {
        public PrerequisiteStatusType Type { get; set; }
        public string Description { get; set; }
    }
}

namespace SharpSetup.UniversalInstaller
{
    public class InstallerContext
    {
        public string ArchiveDirectory { get; set; }
    }
}

namespace SharpSetup.Prerequisites
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PrerequisiteIdAttribute : Attribute
    {
        public PrerequisiteIdAttribute(string id, string name)
        {
        }
    }

    public class PrerequisiteConfiguration
    {
        public PrerequisiteConfiguration(string name, InstallerContext context)
        {
            Name = name;
            Context = context;
            Translations = new Dictionary<string, string>();
        }

        public string Name { get; private set; }
        public InstallerContext Context { get; private set; }
        public IDictionary<string, string> Translations { get; private set; }
        internal PrerequisiteBase Prerequisite { get; set; }

        public XmlDocument Xml
        {
            get
            {
                var document = new XmlDocument();
                using (XmlWriter writer = document.CreateNavigator().AppendChild())
                {
                    new XmlSerializer(Prerequisite.GetType()).Serialize(writer, Prerequisite);
                }
                return document;
            }
        }

        public string GetTranslationOrDefault(string key)
        {
            string text;
            if (Translations.TryGetValue(key, out text) || Prerequisite.TranslatableStrings.TryGetValue(key, out text))
                return text;
            return key;
        }
    }
}

namespace SharpSetup.Prerequisites.Base
{
    public abstract class PrerequisiteBase
    {
        private PrerequisiteConfiguration configuration;

        [XmlIgnore]
        public PrerequisiteConfiguration Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                configuration = value;
                configuration.Prerequisite = this;
            }
        }

        public abstract string Name { get; }
        public abstract PrerequisiteStatus Status { get; }
        public abstract void Download();
        public abstract void Install();
        public abstract void Prepare();

        [XmlIgnore]
        public virtual IDictionary<string, string> TranslatableStrings
        {
            get
            {
                return new Dictionary<string, string>();
            }
        }
    }
}
