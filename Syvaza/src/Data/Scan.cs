/*
 * A row of the Scans table for a point placed at X,Y on a level, recorded as either a scan or a
 * target through its Type string.
 */
using SQLite;
using System;

namespace Syvaza.Data
{
    [Table("Scans")]
    public class Scan : IEntity
    {
        public const string ScanTypeId = "Scan";
        public const string TargetTypeId = "Target";

        [AutoIncrement, PrimaryKey, Column("_id")]
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int LevelId { get; set; }

        /// <summary>
        /// This is an exact, case-sensitive comparison, so a null or any other Type string makes
        /// both IsScan and IsTarget false.
        /// </summary>
        [Ignore]
        public bool IsScan => Type == ScanTypeId;

        [Ignore]
        public bool IsTarget => Type == TargetTypeId;

        [Ignore]
        public bool MultiLevelScan { get; set; }
    }
}
