// Stand-in for the legacy MongoDB driver's query builder (package mongocsharpdriver), which is not
// served here: only MongoDB.Driver.IMongoQuery and MongoDB.Driver.Builders.Query.EQ, as the tool
// calls them. A query is a plain filter document that MongoDB.Driver can send.
using MongoDB.Bson;

namespace MongoDB.Driver
{
    /// <summary>
    /// a query built by Query, convertible to its filter document
    /// </summary>
    public interface IMongoQuery : IConvertibleToBsonDocument
    {
    }
}

namespace MongoDB.Driver.Builders
{
    /// <summary>
    /// builds filter documents
    /// </summary>
    public static class Query
    {
        /// <summary>
        /// name equal to value: { name: value }
        /// </summary>
        public static IMongoQuery EQ(string name, BsonValue value)
        {
            return new QueryDocument(name, value);
        }

        private class QueryDocument : IMongoQuery
        {
            private readonly BsonDocument document;

            public QueryDocument(string name, BsonValue value)
            {
                document = new BsonDocument(name, value);
            }

            public BsonDocument ToBsonDocument()
            {
                return document;
            }
        }
    }
}
