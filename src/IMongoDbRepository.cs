/*
 * Declares the asynchronous data-access contract for one entity type: lookup by Guid, by driver
 * filter or of all documents, plus insert, delete by id or filter, and whole-document replace, for
 * entities that implement IDTOEntity and have a parameterless constructor.
 */
using Common.Data.DTO;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Mongo
{
    public interface IMongoDbRepository<TDataEntity> where TDataEntity : IDTOEntity, new()
    {
        Task<TDataEntity> GetOne(Guid id);

        Task<TDataEntity> GetOneByFilter(FilterDefinition<TDataEntity> filter);

        Task<IEnumerable<TDataEntity>> GetMany(FilterDefinition<TDataEntity> filter);

        Task<IEnumerable<TDataEntity>> GetAll();

        Task AddOne(TDataEntity item);

        Task DeleteOne(string id);

        Task DeleteMany(FilterDefinition<TDataEntity> filter);

        Task ReplaceOne(TDataEntity entity);
    }
}
