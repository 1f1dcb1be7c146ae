// Stand-in for the maker's application-management and identity services (GALREVAN.ApplicationMng.*,
// GALREVAN.Identity.Business): the applications tree in its own SQLite database.
using GALREVAN.ApplicationMng.Business.Models;
using GALREVAN.ApplicationMng.Db;
using GALREVAN.ApplicationMng.Entities;
using Microsoft.EntityFrameworkCore;
using StandIns;

namespace GALREVAN.ApplicationMng.Entities
{
    /// <summary>
    /// An application (a business or a ward office) under its parent application.
    /// </summary>
    public class SystemApplication
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        /// <summary>
        /// Metadata by key; "fieldValues" holds the ward code of the application.
        /// </summary>
        public ApplicationMetadata MetadataObj { get; set; }
    }

    /// <summary>
    /// Metadata of an application; a missing key reads as null.
    /// </summary>
    public class ApplicationMetadata : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }
}

namespace GALREVAN.ApplicationMng.Business.Models
{
    public class ApplicationQueryModel
    {
        public Guid? ParentId { get; set; }
    }
}

namespace GALREVAN.ApplicationMng.Db
{
    public class ApplicationMngDataContext : DbContext
    {
        public ApplicationMngDataContext(DbContextOptions<ApplicationMngDataContext> options) : base(options)
        {
        }

        public DbSet<SystemApplication> Applications { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SystemApplication>().Property(x => x.MetadataObj).AsJson();
        }
    }
}

namespace GALREVAN.ApplicationMng.Business
{
    public interface IApplicationRepository
    {
        /// <summary>
        /// The applications whose parent is the query's ParentId.
        /// </summary>
        Task<IEnumerable<SystemApplication>> ListAsync(ApplicationQueryModel query);
    }

    public class ApplicationRepository : IApplicationRepository
    {
        private readonly ApplicationMngDataContext _dbContext;

        public ApplicationRepository(ApplicationMngDataContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<IEnumerable<SystemApplication>> ListAsync(ApplicationQueryModel query)
        {
            return await _dbContext.Applications.Where(x => x.ParentId == query.ParentId).ToListAsync();
        }
    }
}

namespace GALREVAN.Identity.Business
{
    /// <summary>
    /// The identity service's application service; injected into the library, nothing of it is called.
    /// </summary>
    public interface IApplicationService
    {
    }

    public class ApplicationService : IApplicationService
    {
    }
}
