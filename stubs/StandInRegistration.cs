// The host's part for the stand-ins (no outside counterpart): registers their contexts, with connection
// strings from configuration, their services and the root application, and creates their schemas.
using GALREVAN.ApplicationMng.Business;
using GALREVAN.ApplicationMng.Db;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.DB;
using GALREVAN.Dictionary.Business.ProvinceV2;
using GALREVAN.Dictionary.DbSqlServer;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.DB;
using GALREVAN.Identity.Business;
using GALREVAN.Mussurana.Business;
using GALREVAN.Musurana.DB;
using GALREVAN.PIM.DB;
using GALREVAN.ProductTraceability.Business;
using GALREVAN.ProductTraceability.Business.Constants.ApplicationRoot;
using GALREVAN.QRService.DB;
using GALREVAN.SProduction.DB;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace StandIns
{
    public static class StandInServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the stand-ins. SQLite connection strings come from ConnectionStrings:BaseService,
        /// ApplicationMng, Dictionary, PIM, QRService, SProduction and ProductTraceability; the farms'
        /// PostgreSQL one from ConnectionStrings:Mussurana. The file-management context uses the extend
        /// database (TraceabilityExtendDbSettings:ConnectionString); the root application is ApplicationIdRoot.
        /// </summary>
        public static IServiceCollection AddStandIns(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddDbContext<BaseServiceDbContext>(x => x.UseSqlite(configuration.GetConnectionString("BaseService")));
            services.AddDbContext<ApplicationMngDataContext>(x => x.UseSqlite(configuration.GetConnectionString("ApplicationMng")));
            services.AddDbContext<DictionarySqlDbContext>(x => x.UseSqlite(configuration.GetConnectionString("Dictionary")));
            services.AddDbContext<PIMServiceDbContext>(x => x.UseSqlite(configuration.GetConnectionString("PIM")));
            services.AddDbContext<QRServiceDbContext>(x => x.UseSqlite(configuration.GetConnectionString("QRService")));
            services.AddDbContext<SProductionDbContext>(x => x.UseSqlite(configuration.GetConnectionString("SProduction")));
            services.AddDbContext<TraceabilityDataContext>(x => x.UseSqlite(configuration.GetConnectionString("ProductTraceability")));
            services.AddDbContext<FileMngDataContext>(x => x.UseSqlite(configuration["TraceabilityExtendDbSettings:ConnectionString"]));
            services.AddDbContext<MussuranaPostgresDbContext>(x => x.UseNpgsql(configuration.GetConnectionString("Mussurana")));

            services.AddSingleton(new ApplicationRoot { ApplicationIdRoot = Guid.Parse(configuration["ApplicationIdRoot"]) });
            services.AddScoped<IBaseCategoryService, BaseCategoryService>();
            services.AddScoped<IApplicationRepository, ApplicationRepository>();
            services.AddScoped<IApplicationService, ApplicationService>();
            services.AddScoped<IWardV2Repository, WardV2Repository>();
            services.AddScoped<INodeService, NodeService>();
            services.AddScoped<IFarmService, FarmService>();
            services.AddScoped<IPackagingLotService, PackagingLotService>();
            services.AddScoped<IExecutionWorkService, ExecutionWorkService>();
            return services;
        }

        /// <summary>
        /// Creates the stand-ins' schemas. Call it after the extend context's EnsureCreated: the
        /// file-management tables are then added to that same database.
        /// </summary>
        public static void EnsureStandInDatabases(this IServiceProvider provider)
        {
            provider.GetRequiredService<BaseServiceDbContext>().Database.EnsureCreated();
            provider.GetRequiredService<ApplicationMngDataContext>().Database.EnsureCreated();
            provider.GetRequiredService<DictionarySqlDbContext>().Database.EnsureCreated();
            provider.GetRequiredService<PIMServiceDbContext>().Database.EnsureCreated();
            provider.GetRequiredService<QRServiceDbContext>().Database.EnsureCreated();
            provider.GetRequiredService<SProductionDbContext>().Database.EnsureCreated();
            provider.GetRequiredService<TraceabilityDataContext>().Database.EnsureCreated();
            provider.GetRequiredService<MussuranaPostgresDbContext>().Database.EnsureCreated();
            var fileMng = provider.GetRequiredService<FileMngDataContext>();
            if (!fileMng.Database.EnsureCreated())
            {
                try
                {
                    fileMng.GetService<IRelationalDatabaseCreator>().CreateTables();
                }
                catch (SqliteException)
                {
                    // The tables are there already.
                }
            }
        }
    }
}
