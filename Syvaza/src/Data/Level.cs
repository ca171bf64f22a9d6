using SQLite;

namespace Syvaza.Data
{
    /// <summary>
    /// A floor of a project; Image is the stored path of its plan picture.
    /// </summary>
    [Table("Levels")]
    public class Level : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public int ProjectId { get; set; }
    }
}
