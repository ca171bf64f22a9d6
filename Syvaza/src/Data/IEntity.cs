/*
 * Contract for stored records that are identified by a nullable integer key.
 */
namespace Syvaza.Data
{
    public interface IEntity
    {
        int? Id { get; set; }
    }
}
