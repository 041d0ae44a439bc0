/*
 * MongoDB context for payment orders: it passes the settings and the fixed prefix "CB_" to the
 * MongoDbContext base and declares the indexes the Orders collection needs.
 */
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Payment.Domain;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Payment.Infrastructure;
internal class PaymentDbContext(MongoDbSettings mongoDbSettings) : MongoDbContext(mongoDbSettings, "CB_")
{
    /// <summary>
    /// Starts as null and has only a private setter, so it must be populated before CreateIndexes
    /// runs or the index calls throw.
    /// </summary>
    public IMongoCollection<Order> Orders { get; private set; } = null!;

    protected override void CreateIndexes()
    {
        // ReferenceId and TransactionDetails.SessionId get unique indexes, so MongoDB rejects a
        // second order with the same value; the other four fields get plain ascending indexes for
        // lookups.
        Orders.Indexes.CreateOne(new CreateIndexModel<Order>(Builders<Order>.IndexKeys.Ascending(x => x.ReferenceId), new CreateIndexOptions { Name = nameof(Order.ReferenceId), Unique = true }));
        Orders.Indexes.CreateOne(new CreateIndexModel<Order>(Builders<Order>.IndexKeys.Ascending(x => x.PlanId), new CreateIndexOptions { Name = nameof(Order.PlanId), Unique = false }));
        Orders.Indexes.CreateOne(new CreateIndexModel<Order>(Builders<Order>.IndexKeys.Ascending(x => x.DiscountId), new CreateIndexOptions { Name = nameof(Order.DiscountId), Unique = false }));
        Orders.Indexes.CreateOne(new CreateIndexModel<Order>(Builders<Order>.IndexKeys.Ascending(x => x.UserId), new CreateIndexOptions { Name = nameof(Order.UserId), Unique = false }));
        Orders.Indexes.CreateOne(new CreateIndexModel<Order>(Builders<Order>.IndexKeys.Ascending(x => x.SubscriptionId), new CreateIndexOptions { Name = nameof(Order.SubscriptionId), Unique = false }));
        Orders.Indexes.CreateOne(new CreateIndexModel<Order>(Builders<Order>.IndexKeys.Ascending(x => x.TransactionDetails.SessionId), new CreateIndexOptions { Name = "SessionId", Unique = true }));
    }
}
