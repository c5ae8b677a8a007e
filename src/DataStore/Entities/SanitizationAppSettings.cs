/*
 * Defines a serializable settings row holding a string key, a value, an encryption flag and a Unix
 * modified time, plus its FluentNHibernate mapping to the AppSettings table.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore.Entities
{
    [Serializable]
    public class SanitizationAppSettings
    {
        public virtual string Key { get; set; }

        public virtual bool IsEncrypted { get; set; }

        public virtual string Value { get; set; }

        public virtual long ModifiedTime { get; set; }
    }

    public class SanitizationAppSettingsMap : ClassMap<SanitizationAppSettings>
    {
        public SanitizationAppSettingsMap()
        {
            Table("AppSettings");
            // Key is the primary key with assigned generation, so callers supply it and each key
            // names one row.
            Id(x => x.Key).GeneratedBy.Assigned();
            Map(x => x.Value);
            Map(x => x.IsEncrypted);
            Map(x => x.ModifiedTime);
        }
    }
}
