/*
 * Builds one client and database from a connection string and hands out typed collections named
 * after the entity type.
 */
using MongoDB.Driver;

namespace Common.Mongo
{
    public class MongoDbContext
    {
        private readonly IMongoClient _client;
        private readonly IMongoDatabase _database;

        public MongoDbContext(string mongoConnectionString, string databaseName)
        {
            // With a null or empty connection string, no client is created and _database stays
            // null.
            if (!string.IsNullOrEmpty(mongoConnectionString))
            {
                _client = new MongoClient(mongoConnectionString);
                _database = _client.GetDatabase(databaseName);
            }
        }

        public IMongoCollection<TEntity> GetCollection<TEntity>()
        {
            // For example, type Order maps to collection "orders".
            return _database.GetCollection<TEntity>(typeof(TEntity).Name.ToLower() + "s");
        }
    }
}
