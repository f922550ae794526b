/*
 * Tests BaseMongoRepository through IMongoUtil<T>, and MongoUtil<T> directly, against one
 * MongoServer process shared by the class. Each test instance uses its own database. The CRUD
 * tests insert ranked Note records and check filtering, sorting, paging, counts, and the boolean
 * results of update and delete. The geo tests place three shops east of a centre point and check
 * distance search, paging, projection, and a region filter read from the signed-in user's Expand
 * claim.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using QuasaRio.Aliyun.Mongo;
using System.Security.Claims;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    public class MongoServerStandIn : StandInServer
    {
        public MongoServerStandIn() : base("MongoServer", "{0}")
        {
        }
    }

    /// <summary>
    /// Two MongoTable attributes from different namespaces are used here and on AnnotatedNote, and
    /// both must set the collection name.
    /// </summary>
    [MongoTable("notes")]
    public class Note
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public string Text { get; set; }
        public int Rank { get; set; }
    }

    [Mongo.DataAnnotations.MongoTable("annotated")]
    public class AnnotatedNote
    {
        public ObjectId Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Shop declares only these fields; loc and distance come from BaseGeo.
    /// </summary>
    public class Shop : BaseGeo
    {
        public string Name { get; set; }
        public string Kind { get; set; }
        public string RegionCode { get; set; }
    }

    public class ShopView : BaseGeo
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// MongoUtil and BaseMongoRepository on the MongoDB stand-in server, through AddAliyun.
    /// </summary>
    public class MongoTests : IClassFixture<MongoServerStandIn>
    {
        /// <summary>
        /// A settable HttpContext lets tests sign a user in or clear it. It is a singleton so the
        /// repository sees the same instance.
        /// </summary>
        private class Accessor : IHttpContextAccessor
        {
            public HttpContext HttpContext { get; set; } = new DefaultHttpContext();
        }

        private readonly string connectionString;
        /// <summary>
        /// A new database for each test instance keeps other tests' records out of the counts.
        /// </summary>
        private readonly string database = "test" + Guid.NewGuid().ToString("N");
        private readonly ServiceProvider services;

        public MongoTests(MongoServerStandIn server)
        {
            connectionString = $"mongodb://127.0.0.1:{server.Port}";
            services = Support.Aliyun(o => o.MongoOptions = new MongoOptions { ConnectionString = connectionString, DatabaseName = database }, s =>
            {
                s.AddSingleton<IHttpContextAccessor, Accessor>();
                // Open generic registrations let any record type resolve. Resolved from the root
                // provider, a scoped service is one instance for the provider's life.
                s.AddScoped(typeof(IMongoUtil<>), typeof(BaseMongoRepository<>));
                s.AddScoped(typeof(MongoUtil<>));
            });
        }

        private IMongoUtil<Note> Notes => services.GetRequiredService<IMongoUtil<Note>>();

        private IMongoUtil<Note> Ranked(params int[] ranks)
        {
            var notes = Notes;
            notes.InsertMany(ranks.Select(r => new Note { Text = "note " + r, Rank = r }));
            return notes;
        }

        [Fact]
        public void InsertOneAndInsertManyStoreTheRecords()
        {
            var notes = Notes;
            notes.InsertOne(new Note { Text = "one", Rank = 1 });
            notes.InsertMany(new[] { new Note { Text = "two", Rank = 2 }, new Note { Text = "three", Rank = 3 } });

            Assert.Equal(3, notes.Count(n => n.Rank > 0));
            Assert.Equal(2, notes.Find(n => n.Text == "two").First().Rank);
        }

        [Fact]
        public void FindFiltersSortsReversesAndPages()
        {
            var notes = Ranked(4, 1, 5, 3, 2);

            // Ranks above 1 are 2, 3, 4, 5. Descending that is 5, 4, 3, 2, and page 2 of size 2
            // gives 3, 2. Ascending, page 1 of size 3 gives 2, 3, 4, so pages start at 1.
            Assert.Equal(new[] { 3, 2 }, notes.Find(n => n.Rank > 1, n => n.Rank, true, 2, 2).Select(n => n.Rank));
            Assert.Equal(new[] { 2, 3, 4 }, notes.Find(n => n.Rank > 1, n => n.Rank, false, 1, 3).Select(n => n.Rank));
            Assert.Equal(new[] { "note 5" }, notes.Find(Builders<Note>.Filter.Regex(n => n.Text, "5$")).ToList().Select(n => n.Text));
        }

        [Fact]
        public void CountCountsTheMatchingRecords()
        {
            var notes = Ranked(1, 2, 3, 4);

            Assert.Equal(2, notes.Count(n => n.Rank >= 2 && n.Rank < 4));
            // Rank 1, or text other than "note 2", matches ranks 1, 3 and 4, which makes 3.
            Assert.Equal(3, notes.Count(n => n.Rank == 1 || n.Text != "note 2"));
        }

        [Fact]
        public void UpdateSetsAndIncrementsFields()
        {
            var notes = Ranked(1, 2);

            // Set and Inc combine into one update, so rank 2 becomes 12.
            Assert.True(notes.Update(n => n.Rank == 2, Builders<Note>.Update.Set(n => n.Text, "changed").Inc(n => n.Rank, 10)));

            var changed = notes.Find(n => n.Rank == 12).Single();
            Assert.Equal("changed", changed.Text);
            Assert.Equal(1, notes.Count(n => n.Text == "note 1"));
        }

        [Fact]
        public void ReplaceSwapsTheWholeRecord()
        {
            var notes = Ranked(1);
            var note = notes.Find(n => n.Rank == 1).Single();

            Assert.True(notes.Replace(n => n.Id == note.Id, new Note { Id = note.Id, Text = "replaced", Rank = 7 }));

            Assert.Equal("replaced", notes.Find(n => n.Id == note.Id).Single().Text);
        }

        [Fact]
        public void DeleteRemovesByIdAndByFilter()
        {
            var notes = Ranked(1, 2, 3, 4);
            var first = notes.Find(n => n.Rank == 1).Single();

            Assert.True(notes.Delete(first.Id.ToString()));
            Assert.True(notes.Delete(n => n.Rank >= 3));

            Assert.Equal(new[] { 2 }, notes.Find(n => n.Rank > 0, n => n.Rank).Select(n => n.Rank));
        }

        [Fact]
        public void UpdateAndDeleteThatMatchNothingReturnFalse()
        {
            var notes = Ranked(1);

            Assert.False(notes.Update(n => n.Rank == 99, Builders<Note>.Update.Set(n => n.Text, "x")));
            // Setting the text to its current value also returns false, so the result follows
            // whether anything changed.
            Assert.False(notes.Update(n => n.Rank == 1, Builders<Note>.Update.Set(n => n.Text, "note 1")));
            Assert.False(notes.Delete(ObjectId.GenerateNewId().ToString()));
            Assert.False(notes.Delete(n => n.Rank == 99));
        }

        /// <summary>
        /// The user's Expand claim carries RegionCode as JSON-like text, and FindNear reads it to
        /// limit results.
        /// </summary>
        private void SignInWithRegion(string regionCode)
            => services.GetRequiredService<IHttpContextAccessor>().HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("Expand", "{'RegionCode':'" + regionCode + "'}") }));

        private IMongoUtil<Shop> Shops()
        {
            var shops = services.GetRequiredService<IMongoUtil<Shop>>();
            // From (120.0, 30.0): about 96 m, 960 m and 9.6 km away.
            shops.InsertMany(new[]
            {
                new Shop { Name = "far", Kind = "cafe", RegionCode = "320106", loc = new GEOCoordinates { coordinates = new[] { 120.1, 30.0 } } },
                new Shop { Name = "near", Kind = "cafe", RegionCode = "330102", loc = new GEOCoordinates { coordinates = new[] { 120.001, 30.0 } } },
                new Shop { Name = "middle", Kind = "bar", RegionCode = "320102", loc = new GEOCoordinates { coordinates = new[] { 120.01, 30.0 } } },
            });
            return shops;
        }

        [Fact]
        public void FindNearGivesTheRecordsWithinTheDistanceNearestFirst()
        {
            var repository = Shops();
            // With 2000 as the distance limit, "far" at about 9.6 km is left out.
            var (shops, total) = repository.FindNear<Shop>(120.0, 30.0, 2000, "", 1, 10);

            Assert.Equal(2, total);
            Assert.Equal(new[] { "near", "middle" }, shops.Select(s => s.Name));
            Assert.InRange(shops[0].distance, 90, 110);
            // Region "3301" keeps only RegionCodes starting with it, so "near" (330102) remains.
            SignInWithRegion("3301");
            Assert.Equal(new[] { "near" }, repository.FindNear<Shop>(120.0, 30.0, 2000, "", 1, 10).Item1.Select(s => s.Name));
            // Outside a request, as in a background service, there is no HttpContext.
            services.GetRequiredService<IHttpContextAccessor>().HttpContext = null;
            // With no HttpContext the region filter is skipped, and both shops count again.
            Assert.Equal(2, repository.FindNear<Shop>(120.0, 30.0, 2000, "", 1, 10).Item2);
        }

        [Fact]
        public void FindNearWithOptionsFiltersProjectsAndPages()
        {
            var option = new GeoOption { Center = new[] { 120.0, 30.0 }, MaxDistance = 20000 };

            var repository = Shops();
            // The cafes are "near" and "far", nearest first, so page 2 of size 1 holds "far". The
            // projection keeps Name, loc and distance.
            var (shops, total) = repository.FindNear<ShopView>(option, ",'query':{'Kind':'cafe'}", "{'$project':{'Name':1,'loc':1,'distance':1}}", 2, 1);

            Assert.Equal(2, total);
            var shop = Assert.Single(shops);
            Assert.Equal("far", shop.Name);
            Assert.Equal(new[] { 120.1, 30.0 }, shop.loc.coordinates);
            Assert.InRange(shop.distance, 9000, 10000);
            SignInWithRegion("3201");
            // Region "3201" leaves only the cafe "far" (320106).
            Assert.Equal(1, repository.FindNear<Shop>(option, ",'query':{'Kind':'cafe'}", "", 1, 10).Item2);
        }

        [Fact]
        public void TheCollectionIsNamedByMongoTableOrTheTypesFullName()
        {
            services.GetRequiredService<MongoUtil<Note>>().InsertOne(new Note { Text = "x" });
            services.GetRequiredService<MongoUtil<Shop>>().InsertOne(new Shop { Name = "y" });
            services.GetRequiredService<MongoUtil<AnnotatedNote>>().InsertOne(new AnnotatedNote { Text = "z" });

            var db = new MongoClient(connectionString).GetDatabase(database);
            // The attributed types use the names they give, and Shop, which has no attribute,
            // falls back to its full type name.
            Assert.Equal(1, db.GetCollection<BsonDocument>("notes").CountDocuments(FilterDefinition<BsonDocument>.Empty));
            Assert.Equal(1, db.GetCollection<BsonDocument>(typeof(Shop).FullName).CountDocuments(FilterDefinition<BsonDocument>.Empty));
            Assert.Equal(1, db.GetCollection<BsonDocument>("annotated").CountDocuments(FilterDefinition<BsonDocument>.Empty));
        }
    }
}
