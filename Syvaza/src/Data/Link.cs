/*
 * A row of the Links table that joins a start scan and an end scan by their ids; the Ignore
 * attribute keeps IsSelected out of storage.
 */
using SQLite;

namespace Syvaza.Data
{
    [Table("Links")]
    public class Link : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int? Id { get; set; }
        public int StartScanId { get; set; }
        public int EndScanId { get; set; }
        [Ignore]
        public bool IsSelected { get; set; }
    }
}
