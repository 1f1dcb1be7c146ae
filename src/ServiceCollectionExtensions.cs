/*
 * Registers the extension database context, plus the traceability, farm, craft village and
 * cooperative services and repositories, in the dependency injection container. Every registration
 * uses scoped lifetime, and the method returns the same collection so calls can be chained.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.ProductTraceability.ExtendBusiness.Cooperatives;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLStatisticFarm;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLTraceability;
using GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm;
using GALREVAN.ProductTraceability.ExtendBusiness.Nodes;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendDb.Configs;

namespace GALREVAN.ProductTraceability.ExtendBusiness
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterTraceabilityExtendComponents(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            // The settings section must exist. Get returns null when the section is missing, and
            // reading ConnectionString from that null fails when context options are built.
            var defaultDBSettings = configuration
                        .GetSection("TraceabilityExtendDbSettings")
                        .Get<TraceabilityExtendDbSettings>();

            // The context and its options are both scoped, so each request scope gets its own
            // context built from its own options. Services resolved in the same scope share that
            // one context.
            services.AddDbContext<TraceabilityExtendDbConext>(x => x
                .UseSqlServer(defaultDBSettings.ConnectionString),
                contextLifetime: ServiceLifetime.Scoped,
                optionsLifetime: ServiceLifetime.Scoped);
            // Each interface below is registered once. Resolving it within a scope returns a
            // single instance for that scope, and that instance is disposed with the scope.
            services.AddScoped<IGeneralRepository, GeneralRepository>();
            services.AddScoped<IGeneralService, GeneralService>();
            services.AddScoped<IETLTraceabilityRepository, ETLTraceabilityRepository>();
            services.AddScoped<IETLTraceabilityService, ETLTraceabilityService>();
            services.AddScoped<ICooperativeService, CooperativeService>();
            services.AddScoped<IEtlFarmStateRepository, EtlFarmStateRepository>();
            services.AddScoped<IEtlFarmStateService, EtlFarmStateService>();            
            services.AddScoped<IEtlFarmFieldRepository, EtlFarmFieldRepository>();
            services.AddScoped<IEtlFarmFieldService, EtlFarmFieldService>();
            

            services.AddScoped<IETLStatisticFarmWorkerServices, ETLStatisticFarmWorkerServices>();
            services.AddScoped<IETLStatisticFarmWorkerRepository, ETLStatisticFarmWorkerRepository>();
            services.AddScoped<ICooperativeNodeStatisticService, CooperativeNodeStatisticService>();
            services.AddScoped<IETLCraftVillageService, ETLCraftVillageService>();
            services.AddScoped<IETLCraftVillageRepository, ETLCraftVillageRepository>();
            
            
            services.AddScoped<IEtlFarmDistrictFieldService, EtlFarmDistrictFieldService>();
            services.AddScoped<ICraftVillageDistrictService, CraftVillageDistrictService>();
            services.AddScoped<IFarmStatisticsService, FarmStatisticsService>();
            // CooperativeImportService is constructed with the web host environment, the node
            // service and the cooperative service registered above.
            services.AddScoped<ICooperativeImportService, CooperativeImportService>();            
            
            return services;
        }
    }
}
