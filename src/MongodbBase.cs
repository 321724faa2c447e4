using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace DraroMex.DAL.Mongodb
{
    /// <summary>
    /// a tenant as the Tenant collection holds it
    /// </summary>
    public class TenantModule
    {
        public string ID { get; set; }
    }

    public static class MongodbBase
    {
        private static MongoClient Client = new MongoClient(ConfigurationManager.AppSettings["MongoDBConnection"]);

        #region Query
        /// <summary>
        /// every document of the collection
        /// </summary>
        public static List<BsonDocument> DB_GetALLData(string dbName, string collectionName)
        {
            return Find(new BsonDocument(), dbName, collectionName);
        }

        /// <summary>
        /// the documents matching all filters
        /// </summary>
        public static List<BsonDocument> DB_QueryFilters(IMongoQuery[] filters, string dbName, string collectionName)
        {
            return Find(new BsonDocument("$and", new BsonArray(filters.Select(f => f.ToBsonDocument()))), dbName, collectionName);
        }

        /// <summary>
        /// whether a document has field equal to value
        /// </summary>
        public static bool DB_IsDataExits(string field, string value, string dbName, string collectionName)
        {
            return Find(new BsonDocument(field, value), dbName, collectionName).Count > 0;
        }

        /// <summary>
        /// returnField of the first document whose field equals value, or "" when none does
        /// </summary>
        public static string DB_GetOneNodeDataByFilter(string field, string value, string returnField, string dbName, string collectionName)
        {
            BsonDocument document = Find(new BsonDocument(field, value), dbName, collectionName).FirstOrDefault();
            return document == null ? "" : document[returnField].ToString();
        }

        private static List<BsonDocument> Find(BsonDocument filter, string dbName, string collectionName)
        {
            return Client.GetDatabase(dbName).GetCollection<BsonDocument>(collectionName).Find(filter).ToList();
        }
        #endregion

        #region Tenant and Domain
        public static bool IsTenantDBExist(string tenantName, string dbName, string collectionName)
        {
            return DB_IsDataExits("name", tenantName, dbName, collectionName);
        }

        public static TenantModule DB_GetTenantModule(string tenantName, string dbName, string collectionName)
        {
            return new TenantModule { ID = DB_GetOneNodeDataByFilter("name", tenantName, "_id", dbName, collectionName) };
        }

        public static bool DB_IsDomainExit(string tenantName, string domainName, string dbName, string collectionName)
        {
            return DB_GetDomainGuidByDomainName(tenantName, domainName, dbName, collectionName) != "";
        }

        /// <summary>
        /// the guid of the tenant's domain of that name, or "" when it has none
        /// </summary>
        public static string DB_GetDomainGuidByDomainName(string tenantName, string domainName, string dbName, string collectionName)
        {
            BsonValue domain = Find(new BsonDocument("name", tenantName), dbName, collectionName)
                .SelectMany(t => t.GetValue("domains", new BsonArray()).AsBsonArray)
                .FirstOrDefault(d => d["name"] == domainName);
            return domain == null ? "" : domain["guid"].ToString();
        }
        #endregion
    }
}
