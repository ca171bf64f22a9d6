using System;
using SQLite;

namespace Syvaza.Data
{
    /// <summary>
    /// A project: its name, the date of its last save and the prefixes and starts that new scan
    /// and target names are numbered from. Equal when every stored field is equal.
    /// </summary>
    [Table("Projects")]
    public class Project : IEntity, ICloneable
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int? Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Date { get; set; }
        public string Prefix { get; set; } = string.Empty;
        public string Start { get; set; }
        /// <summary>
        /// Nothing in the UI sets the target numbering, so a new project starts with it.
        /// </summary>
        public string TargetPrefix { get; set; } = "T";
        public string TargetStart { get; set; } = "001";

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is Project other
                && Id == other.Id
                && Name == other.Name
                && Date == other.Date
                && Prefix == other.Prefix
                && Start == other.Start
                && TargetPrefix == other.TargetPrefix
                && TargetStart == other.TargetStart;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
