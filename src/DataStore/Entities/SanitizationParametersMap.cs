/*
 * Maps SanitizationAppSettings to the AppSettings table with the same identifier, columns and
 * assigned key generation as SanitizationAppSettingsMap.
 */
using FluentNHibernate.Mapping;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore.Entities
{
    public class SanitizationParametersMap : ClassMap<SanitizationAppSettings>
    {
        public SanitizationParametersMap()
        {
            Table("AppSettings");
            Id(x => x.Key).GeneratedBy.Assigned();
            Map(x => x.Value);
            Map(x => x.IsEncrypted);
            Map(x => x.ModifiedTime);
        }
    }
}
