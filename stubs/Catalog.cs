// Stand-in for the maker's product, QR-code and production services (GALREVAN.PIM.*,
// GALREVAN.QRService.*, GALREVAN.SProduction.*): each in its own SQLite database.
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.PIM.Entities;
using GALREVAN.QRService.Entities;
using GALREVAN.SProduction.Entities;
using Microsoft.EntityFrameworkCore;
using StandIns;

namespace GALREVAN.PIM.Entities
{
    /// <summary>
    /// A product template of one type ("product"...), with its metadata fields.
    /// </summary>
    public class ProductTemplate : BaseEntity
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
    }
}

namespace GALREVAN.PIM.DB
{
    public class PIMServiceDbContext : DbContext
    {
        public PIMServiceDbContext(DbContextOptions<PIMServiceDbContext> options) : base(options)
        {
        }

        public DbSet<ProductTemplate> ProductTemplates { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ProductTemplate>().Property(x => x.MetadataContentObjs).AsJson();
        }
    }
}

namespace GALREVAN.QRService.Entities
{
    /// <summary>
    /// A QR code; active once it is activated.
    /// </summary>
    public class QREntity : BaseEntity
    {
        public Guid Id { get; set; }
        public bool IsActive { get; set; }
    }
}

namespace GALREVAN.QRService.DB
{
    public class QRServiceDbContext : DbContext
    {
        public QRServiceDbContext(DbContextOptions<QRServiceDbContext> options) : base(options)
        {
        }

        public DbSet<QREntity> QREntities { get; set; }
    }
}

namespace GALREVAN.SProduction.Entities
{
    /// <summary>
    /// A production lot.
    /// </summary>
    public class Production : BaseEntity
    {
        public Guid Id { get; set; }
    }
}

namespace GALREVAN.SProduction.DB
{
    public class SProductionDbContext : DbContext
    {
        public SProductionDbContext(DbContextOptions<SProductionDbContext> options) : base(options)
        {
        }

        public DbSet<Production> Productions { get; set; }
    }
}
