/*
 * Marks the Id property as the MongoDB document key through the driver's BsonId attribute.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Common.Mongo
{
    public interface IMongoEntity
    {
        [BsonId]
        string Id { get; set; }
    }
}
