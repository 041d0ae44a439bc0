// Stand-in for the SeldeLia.DevKit.Infrastructure framework assembly: the licence check, the AutoMapper
// profile registration and the MongoDB context and repository base that the payment module builds on.
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.Services;

namespace SeldeLia.DevKit.Infrastructure.Services.LicenseValidator
{
    public enum LicenseType { SeldeLiaDevKit }

    // Licence check stand-in: no licence can be had here, so it always refuses and says so.
    public static class LicenseValidatorService
    {
        public static bool ValidateLicense(IServiceCollection services, LicenseType licenseType, string moduleName)
        {
            Console.Error.WriteLine($"Licence check ({licenseType}) for module {moduleName}: refused, no licence can be had here.");
            return false;
        }
    }
}

namespace SeldeLia.DevKit.Infrastructure.Mapping
{
    public static class MappingExtensions
    {
        public static IServiceCollection AddMappingProfileFromAssemblyContaining<T>(this IServiceCollection services) =>
            services.AddAutoMapper(_ => { }, typeof(T).Assembly);
    }
}

namespace SeldeLia.DevKit.Infrastructure.Database
{
    public class MongoDbSettings
    {
        public string ConnectionString { get; set; } = "";
        public string DatabaseName { get; set; } = "";
    }

    // Fills the derived context's IMongoCollection<T> properties (collection name: prefix + property
    // name), maps their document types, then lets the context create its indexes.
    public abstract class MongoDbContext
    {
        static readonly object MapLock = new();

        static MongoDbContext()
        {
            BsonSerializer.TryRegisterSerializer(new DecimalSerializer(BsonType.Decimal128));
            BsonSerializer.TryRegisterSerializer(new NullableSerializer<decimal>(new DecimalSerializer(BsonType.Decimal128)));
        }

        protected MongoDbContext(MongoDbSettings settings, string collectionPrefix)
        {
            var database = new MongoClient(settings.ConnectionString).GetDatabase(settings.DatabaseName);
            foreach (var property in GetType().GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(IMongoCollection<>)))
            {
                var documentType = property.PropertyType.GetGenericArguments()[0];
                lock (MapLock) MapClass(documentType);
                property.SetValue(this, typeof(MongoDbContext).GetMethod(nameof(GetCollection), BindingFlags.NonPublic | BindingFlags.Static)!
                    .MakeGenericMethod(documentType).Invoke(null, [database, collectionPrefix + property.Name]));
            }

            CreateIndexes();
        }

        protected abstract void CreateIndexes();

        static IMongoCollection<T> GetCollection<T>(IMongoDatabase database, string name) => database.GetCollection<T>(name);

        // Stored documents load without their constructors running.
        static void MapClass(Type type)
        {
            if (!type.IsClass || type == typeof(string) || type.Namespace!.StartsWith("System") || BsonClassMap.IsClassMapRegistered(type))
                return;
            if (type.BaseType is { } baseType) MapClass(baseType);
            var classMap = new BsonClassMap(type);
            classMap.AutoMap();
            classMap.SetIgnoreExtraElements(true);
            if (!type.IsAbstract) classMap.SetCreator(() => RuntimeHelpers.GetUninitializedObject(type));
            BsonClassMap.RegisterClassMap(classMap);
            foreach (var memberMap in classMap.DeclaredMemberMaps) MapClass(memberMap.MemberType);
        }
    }

    public abstract class MongoDbBaseAggregateRepository<T>(IMongoCollection<T> collection) : IBaseAggregateRepository<T> where T : AggregateRoot
    {
        public Task AddAsync(T entity) => collection.InsertOneAsync(entity);

        public async Task<T?> GetByIdAsync(string id) => await collection.Find(x => x.Id == id).FirstOrDefaultAsync();

        public async Task<IEnumerable<T>> GetListAsync() => await collection.Find(FilterDefinition<T>.Empty).ToListAsync();

        // Replaces the stored document only while it still has the version that was loaded.
        public async Task ConcurrencySafeUpdateAsync(T entity, int version)
        {
            entity.Version = version + 1;
            var result = await collection.ReplaceOneAsync(x => x.Id == entity.Id && x.Version == version, entity);
            if (result.MatchedCount == 0)
            {
                entity.Version = version;
                throw new DBConcurrencyException($"{typeof(T).Name} {entity.Id} was changed since version {version} was loaded.");
            }
        }
    }
}
