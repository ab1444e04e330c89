/*
 * Integration tests for the generic MongoDB repository and its context, run against a server
 * process that a Node script starts. xUnit creates one MongoServer for the whole test class and
 * disposes it afterwards, so every test shares one server. Each test seeds its own database name
 * through Seed, which keeps their documents apart. The tests pin down the edge cases: null when
 * nothing matches, and exceptions for ambiguous, unknown or repeated operations.
 */
using Common.Data.DTO;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Common.Mongo.Tests
{
    public class Order : IDTOEntity
    {
        [BsonId]
        public string ID { get; set; }

        public string Name { get; set; }
    }

    public class MongoServer : IDisposable
    {
        private readonly Process _process;

        public MongoServer()
        {
            // Resolves the stub script relative to the test output directory, five folders up.
            var script = AppContext.BaseDirectory + "../../../../../stubs/mongo-server.js";
            _process = Process.Start(new ProcessStartInfo("node") { ArgumentList = { script, "0" }, RedirectStandardOutput = true });
            // Blocks until the script prints its first line, then uses the last space-separated
            // word of that line as the host part of the connection string.
            ConnectionString = "mongodb://" + _process.StandardOutput.ReadLine().Split(' ').Last();
        }

        public string ConnectionString { get; }

        public void Dispose()
        {
            // Killing the process stops the server once every test in the class is done.
            _process.Kill();
        }
    }

    public class MongoRepositoryTests : IClassFixture<MongoServer>
    {
        private readonly MongoServer _server;

        public MongoRepositoryTests(MongoServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task ContextNamesCollectionsAndServesTheRepository()
        {
            var context = new MongoDbContext(_server.ConnectionString, "context");
            Assert.Equal("orders", context.GetCollection<Order>().CollectionNamespace.CollectionName);
            // The connection string and database name are null here, so the repository can only
            // reach the server through the given context.
            var repository = new MongoRepository<Order>(null, null, context);
            await repository.AddOne(new Order { ID = "1" });
            Assert.Single(await repository.GetAll());
            // An empty connection string makes GetCollection throw NullReferenceException rather
            // than a driver error.
            Assert.Throws<NullReferenceException>(() => new MongoDbContext("", "context").GetCollection<Order>());
        }

        [Fact]
        public async Task GetOneFindsAnAddedEntityById()
        {
            var repository = await Seed("getOne", "a");
            var id = Guid.Parse((await repository.GetAll()).Single().ID);
            Assert.Equal("a", (await repository.GetOne(id)).Name);
            Assert.Null(await repository.GetOne(Guid.NewGuid()));
        }

        [Fact]
        public async Task GetOneByFilterGetManyAndGetAllReturnTheirMatches()
        {
            var repository = await Seed("filters", "a", "b", "b");
            Assert.Equal("a", (await repository.GetOneByFilter("{ Name: 'a' }")).Name);
            Assert.Null(await repository.GetOneByFilter("{ Name: 'c' }"));
            // Two documents are named b, so the single-result lookup throws instead of picking
            // one.
            await Assert.ThrowsAsync<InvalidOperationException>(() => repository.GetOneByFilter("{ Name: 'b' }"));
            Assert.Equal(2, (await repository.GetMany("{ Name: 'b' }")).Count());
            Assert.Equal(3, (await repository.GetAll()).Count());
        }

        [Fact]
        public async Task ReplaceOneStoresNewContentAndThrowsForAnUnknownId()
        {
            var repository = await Seed("replace", "a");
            var order = (await repository.GetAll()).Single();
            order.Name = "b";
            await repository.ReplaceOne(order);
            // Identical content is matched, not modified.
            await repository.ReplaceOne(order);
            Assert.Equal("b", (await repository.GetAll()).Single().Name);
            // Replacing an ID that is not stored throws exactly Exception, not a subtype, since
            // ThrowsAsync checks the exact type.
            await Assert.ThrowsAsync<Exception>(() => repository.ReplaceOne(new Order { ID = "unknown" }));
        }

        [Fact]
        public async Task DeleteOneRemovesOneDocumentAndThrowsWhenNoneMatches()
        {
            var repository = await Seed("deleteOne", "a", "b", "b");
            var id = (await repository.GetOneByFilter("{ Name: 'a' }")).ID;
            await repository.DeleteOne(id);
            // Deletes only one of the two b documents, so one b is left of the three seeded.
            await repository.DeleteOne((FilterDefinition<Order>)"{ Name: 'b' }");
            Assert.Equal("b", (await repository.GetAll()).Single().Name);
            // A second delete of the same ID throws, and its message names the missing ID.
            Assert.Contains(id, (await Assert.ThrowsAsync<Exception>(() => repository.DeleteOne(id))).Message);
        }

        [Fact]
        public async Task DeleteManyRemovesEveryMatchAndKeepsTheRest()
        {
            var repository = await Seed("deleteMany", "a", "b", "b");
            await repository.DeleteMany("{ Name: 'b' }");
            Assert.Equal("a", (await repository.GetAll()).Single().Name);
        }

        private async Task<MongoRepository<Order>> Seed(string databaseName, params string[] names)
        {
            var repository = new MongoRepository<Order>(_server.ConnectionString, databaseName);
            foreach (var name in names)
                await repository.AddOne(new Order { ID = Guid.NewGuid().ToString(), Name = name });
            return repository;
        }
    }
}
