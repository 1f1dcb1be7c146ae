/*
 * Builds a web application host over per-test databases: SQLite files in a unique temporary folder
 * and a PostgreSQL database with a unique name. Configuration is fed from memory before the
 * extension's services are registered. One service scope lives from construction to Dispose, so
 * every Get and Save works through it. Dispose drops the PostgreSQL database, releases the host
 * and SQLite pools, then deletes the folder.
 */
using GALREVAN.ApplicationMng.Db;
using GALREVAN.ApplicationMng.Entities;
using GALREVAN.Dictionary.DbSqlServer;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Musurana.DB;
using GALREVAN.ProductTraceability.ExtendBusiness;
using GALREVAN.ProductTraceability.ExtendDb;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace ExtendBusiness.Tests
{
    /// <summary>
    /// A host joined as the example joins it, on fresh stand-in databases (SQLite files in a temporary
    /// folder, a PostgreSQL database of its own), with two applications under the root: A with ward
    /// code 20001 in its metadata, B without; and wards 20001, 20002 of province 20, 30001 of province 30.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// Parent of both applications and owner of root product types; also supplied as
        /// ApplicationIdRoot.
        /// </summary>
        public static readonly Guid Root = Guid.Parse("6f1c2a3e-0000-4000-8000-000000000001");
        public readonly Guid AppA = Guid.NewGuid();
        public readonly Guid AppB = Guid.NewGuid();
        public readonly WardV2 Ward1 = new WardV2 { Id = Guid.NewGuid(), WardCode = "20001", Name = "Phường Một", ProvinceCode = "20" };
        public readonly WardV2 Ward2 = new WardV2 { Id = Guid.NewGuid(), WardCode = "20002", Name = "Xã Hai", ProvinceCode = "20" };
        /// <summary>
        /// Unique per host, so test runs never share database files or uploaded imports.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "extend-tests-" + Guid.NewGuid().ToString("N"));
        private readonly WebApplication _app;
        private readonly IServiceScope _scope;

        public TestHost()
        {
            Directory.CreateDirectory(Folder);
            // The content root is the temporary folder, where uploads land. The web root is the
            // build output's wwwroot, which holds the Excel template.
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = Folder,
                WebRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot")
            });
            var settings = new Dictionary<string, string>
            {
                ["ApplicationIdRoot"] = Root.ToString(),
                ["TraceabilityExtendDbSettings:ConnectionString"] = Sqlite("extend"),
                ["ConnectionStrings:Mussurana"] = $"Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PGPORT") ?? "55433"};Username=postgres;Database=t{Guid.NewGuid():N}"
            };
            foreach (var name in new[] { "BaseService", "ApplicationMng", "Dictionary", "PIM", "QRService", "SProduction", "ProductTraceability" })
            {
                settings[$"ConnectionStrings:{name}"] = Sqlite(name);
            }
            // Configuration must be in place before the registration calls, which receive
            // builder.Configuration.
            builder.Configuration.AddInMemoryCollection(settings);
            builder.Services.AddStandIns(builder.Configuration);
            builder.Services.RegisterTraceabilityExtendComponents(builder.Configuration);
            _app = builder.Build();
            // Kept for the host's lifetime, so scoped services resolve to one instance across Get
            // calls.
            _scope = _app.Services.CreateScope();
            Get<TraceabilityExtendDbConext>().Database.EnsureCreated();
            _scope.ServiceProvider.EnsureStandInDatabases();

            Save<ApplicationMngDataContext>(
                new SystemApplication { Id = AppA, ParentId = Root, MetadataObj = new ApplicationMetadata { ["fieldValues"] = "20001" } },
                new SystemApplication { Id = AppB, ParentId = Root });
            Save<DictionarySqlDbContext>(Ward1, Ward2, new WardV2 { Id = Guid.NewGuid(), WardCode = "30001", Name = "Xã Ba", ProvinceCode = "30" });
        }

        public IServiceProvider Services => _scope.ServiceProvider;

        public T Get<T>() => _scope.ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// Adds the rows through the stand-in context and saves them.
        /// </summary>
        public void Save<TContext>(params object[] rows) where TContext : DbContext
        {
            var context = Get<TContext>();
            // AddRange accepts mixed entity types, so one call can seed several tables of a
            // context in a single SaveChanges.
            context.AddRange(rows);
            context.SaveChanges();
        }

        public static List<MetaField> Meta(params (string Name, string Value, string Text)[] fields)
        {
            // Name and Value build the MetaField; Text, which may be null, goes to
            // FieldValueTexts.
            return fields.Select(x => new MetaField(x.Name, x.Value) { FieldValueTexts = x.Text }).ToList();
        }

        private string Sqlite(string name) => $"Data Source={Path.Combine(Folder, name + ".db")}";

        public void Dispose()
        {
            // The database is dropped while the scope still exists, because the context comes from
            // that scope.
            Get<MussuranaPostgresDbContext>().Database.EnsureDeleted();
            _scope.Dispose();
            ((IDisposable)_app).Dispose();
            // Pooled SQLite connections keep the .db files open; clearing the pools lets the
            // recursive delete succeed.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
