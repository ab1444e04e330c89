/*
 * Runs a short walk-through of the generic repository against a MongoDB server given as the first
 * argument or a local default. It adds two books, reads one back by its Guid key and queries the
 * other by a JSON filter string. It then replaces the first, deletes it by the string form of its
 * key, and lists the titles that are left.
 */
using Common.Data.DTO;
using Common.Mongo;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Example
{
    public class Book : IDTOEntity
    {
        [BsonId]
        public string ID { get; set; }

        public string Title { get; set; }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // Book entities go to the "books" collection.
            var books = new MongoRepository<Book>(args.Length > 0 ? args[0] : "mongodb://127.0.0.1:27017", "example");
            // The key is kept as a Guid because GetOne takes a Guid, while the entity itself
            // stores the string form.
            var id = Guid.NewGuid();
            await books.AddOne(new Book { ID = id.ToString(), Title = "Emma" });
            await books.AddOne(new Book { ID = Guid.NewGuid().ToString(), Title = "Middlemarch" });
            var emma = await books.GetOne(id);
            Console.WriteLine($"GetOne: {emma.Title}");
            Console.WriteLine($"GetMany: {(await books.GetMany("{ Title: 'Middlemarch' }")).Count()} found");
            emma.Title = "Persuasion";
            await books.ReplaceOne(emma);
            Console.WriteLine($"ReplaceOne: {(await books.GetOne(id)).Title}");
            await books.DeleteOne(id.ToString());
            Console.WriteLine($"DeleteOne, left: {string.Join(", ", (await books.GetAll()).Select(b => b.Title))}");
        }
    }
}
