/*
 * Implements the repository contract over one MongoDB collection per entity type, fetched through
 * a MongoDbContext on every call. Reads use Find with a filter, and writes use the driver's
 * insert, delete and replace calls. Lookups by id match the _id field, and GetOne turns its Guid
 * into the string form first. Single-document delete and replace throw an exception when no
 * document was affected.
 */
using Common.Data.DTO;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Mongo
{
    public class MongoRepository<TDataEntity> : IMongoDbRepository<TDataEntity> where TDataEntity : IDTOEntity, new()
    {
        private readonly MongoDbContext _mongoDbContext;

        public MongoRepository(string mongoConnectionString, string databaseName, MongoDbContext mongoDbContext = null)
        {
            // An injected context takes precedence, and the connection string and database name
            // are then ignored.
            _mongoDbContext = mongoDbContext ?? new MongoDbContext(mongoConnectionString, databaseName);
        }

        public async Task<TDataEntity> GetOne(Guid id)
        {
            var filter = Builders<TDataEntity>.Filter.Eq("_id", id.ToString());
            return await GetOneByFilter(filter);
        }

        public async Task<TDataEntity> GetOneByFilter(FilterDefinition<TDataEntity> filter)
        {
            // SingleOrDefaultAsync returns default when nothing matches and throws when more than
            // one document matches.
            return await GetCollection()
                .Find(filter)
                .SingleOrDefaultAsync();
        }

        public async Task<IEnumerable<TDataEntity>> GetMany(FilterDefinition<TDataEntity> filter)
        {
            return await GetCollection()
                .Find(filter)
                .ToListAsync();
        }

        public async Task<IEnumerable<TDataEntity>> GetAll()
        {
            // An empty BsonDocument filter matches every document in the collection.
            return await GetCollection()
                .Find(new BsonDocument())
                .ToListAsync();
        }

        public async Task AddOne(TDataEntity item)
        {
            await GetCollection().InsertOneAsync(item);
        }

        public async Task DeleteOne(string id)
        {
            var filter =
                new FilterDefinitionBuilder<TDataEntity>()
                    .Eq("_id", id);
            // Goes through the filter overload, so an id with no matching document raises that
            // overload's exception.
            await DeleteOne(filter);
        }

        public async Task DeleteMany(FilterDefinition<TDataEntity> filter)
        {
            await GetCollection().DeleteManyAsync(filter);
        }

        public async Task ReplaceOne(TDataEntity entity)
        {
            var result =
                await GetCollection()
                    .ReplaceOneAsync(
                        new FilterDefinitionBuilder<TDataEntity>()
                            .Eq("_id", entity.ID), entity);
            // Throws only when no document matched; a match with identical content gives
            // ModifiedCount 0 but MatchedCount 1 and passes.
            if (result.ModifiedCount < 1 && result.MatchedCount < 1)
                throw new Exception(string.Format("Did not ReplaceOne for the {0} entity with ID {1}", typeof(TDataEntity).Name, entity.ID));
        }

        public async Task DeleteOne(FilterDefinition<TDataEntity> filter)
        {
            var result = await GetCollection().DeleteOneAsync(filter);
            // The message renders the filter to JSON with the collection's serializer and
            // registry, so the failed criteria can be read.
            if (result.DeletedCount < 1)
                throw new Exception(string.Format("Did not DeleteOne for the {0} entity with filter: {1}", 
                    typeof(TDataEntity).Name, filter.Render(new(GetCollection().DocumentSerializer, GetCollection().Settings.SerializerRegistry)).ToJson()));
        }

        private IMongoCollection<TDataEntity> GetCollection()
        {
            return _mongoDbContext.GetCollection<TDataEntity>();
        }
    }
}
