/*
 * Entity Framework Core context of the extend database. Six DbSet properties expose the statistic
 * tables, and the injected options choose the provider and connection. Program calls EnsureCreated
 * on it before any statistics are refreshed or read.
 */
using GALREVAN.ProductTraceability.ExtendEntities;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLStatisticFarmWorker;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLTraceability;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.ProductTraceability.ExtendDb
{
    /// <summary>
    /// The extend database: the statistics this library builds and stores. Its schema is this model.
    /// </summary>
    public class TraceabilityExtendDbConext : DbContext
    {
        /// <summary>
        /// The constructor adds nothing to the options. With no OnModelCreating override, the
        /// tables, columns and keys follow EF Core conventions.
        /// </summary>
        public TraceabilityExtendDbConext(DbContextOptions<TraceabilityExtendDbConext> options) : base(options)
        {
        }

        /// <summary>
        /// Each of these entities has a Guid Id property, which EF Core takes as its key by
        /// convention.
        /// </summary>
        public DbSet<ETLGeneralEntity> ETLGeneral { get; set; }
        public DbSet<ETLTraceabilityEntity> ETLTraceability { get; set; }
        public DbSet<EtlFarmFieldEntity> EtlFarmFieldEntities { get; set; }
        public DbSet<EtlFarmStateEntity> EtlFarmStateReportEntities { get; set; }
        public DbSet<ETLCraftVillageEntity> ETLCraftVillage { get; set; }
        public DbSet<ETLStatisticFarmWorkerEntity> ETLStatisticFarmWorker { get; set; }
    }
}
