// Stand-in for the maker's base-data service (GALREVAN.BaseService.*, GALREVAN.BaseCategory.Business):
// categories and partners (cooperatives, rural-industry bases) in its own SQLite database.
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using Microsoft.EntityFrameworkCore;
using StandIns;

namespace GALREVAN.BaseService.Entities
{
    /// <summary>
    /// A category of one type (activity field, scale, model...), with its metadata fields.
    /// </summary>
    public class BaseCategoryEntity : BaseEntity
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; }
    }

    /// <summary>
    /// A partner (cooperative, rural-industry base) with its ward and metadata fields.
    /// </summary>
    public class ResPartnerEntity : BaseEntity
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
        public string Ward { get; set; }
        public List<MetaField> MetadataObj { get; set; }
    }
}

namespace GALREVAN.BaseService.DB
{
    public class BaseServiceDbContext : DbContext
    {
        public BaseServiceDbContext(DbContextOptions<BaseServiceDbContext> options) : base(options)
        {
        }

        public DbSet<BaseCategoryEntity> Categories { get; set; }
        public DbSet<ResPartnerEntity> ResPartner { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<BaseCategoryEntity>().Property(x => x.MetadataContentObjs).AsJson();
            modelBuilder.Entity<ResPartnerEntity>().Property(x => x.MetadataObj).AsJson();
        }
    }
}

namespace GALREVAN.BaseCategory.Business
{
    public interface IBaseCategoryService
    {
        /// <summary>
        /// The application's categories of that type that are not deleted.
        /// </summary>
        Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type);
    }

    public class BaseCategoryService : IBaseCategoryService
    {
        private readonly BaseServiceDbContext _dbContext;

        public BaseCategoryService(BaseServiceDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type)
        {
            return await _dbContext.Categories.Where(x => x.ApplicationId == applicationId && x.Type == type && !x.IsDeleted).ToListAsync();
        }
    }
}
