/*
 * Declares the string identifier that every repository entity must carry.
 */
namespace Common.Data.DTO
{
    public interface IDTOEntity
    {
        string ID { get; set; }
    }
}
