/*
 * Defines a command history row and its FluentNHibernate mapping to the CommandHistory table.
 * CommandTime is the assigned identifier, so each command time is one row, and Key gets no column
 * mapping.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore.Entities
{
    [Serializable]
    public class SanitizationCommand
    {
        public virtual string Key { get; set; }
        public virtual long CommandTime { get; set; }
        public virtual long ModifiedTime { get; set; }
    }

    public class SanitizationCommandMap : ClassMap<SanitizationCommand>
    {
        public SanitizationCommandMap()
        {
            Table("CommandHistory");
            Id(x => x.CommandTime).GeneratedBy.Assigned();
            Map(x => x.ModifiedTime);
        }
    }
}
