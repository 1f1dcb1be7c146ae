// Stand-in for the maker's farm service (GALREVAN.Mussurana.*, GALREVAN.Musurana.DB): farms in a real
// PostgreSQL database (stubs/start-postgres.sh), since the library runs PostgreSQL SQL on them.
using GALREVAN.ApplicationMng.Db;
using GALREVAN.Mussurana.Entities;
using GALREVAN.Mussurana.Models;
using GALREVAN.Musurana.DB;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Mussurana.Entities
{
    /// <summary>
    /// A farm; MetadataJson is a JSON array of metadata fields (FieldName, FieldValues, FieldValueTexts).
    /// </summary>
    public class Farm
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public string OwnerName { get; set; }
        public bool IsActive { get; set; }
        public string WardId { get; set; }
        public string WardName { get; set; }
        public string MetadataJson { get; set; }
    }
}

namespace GALREVAN.Mussurana.Models
{
    public class FarmQueryModel
    {
        /// <summary>
        /// Farms in the page: 20 unless the caller asks for another size.
        /// </summary>
        public int PageSize { get; set; } = 20;
    }

    public class FarmPageResponseModel
    {
        public int TotalRecords { get; set; }
        public List<Farm> Content { get; set; }
    }
}

namespace GALREVAN.Musurana.DB
{
    public class MussuranaPostgresDbContext : DbContext
    {
        public MussuranaPostgresDbContext(DbContextOptions<MussuranaPostgresDbContext> options) : base(options)
        {
        }

        public DbSet<Farm> Farms { get; set; }
    }
}

namespace GALREVAN.Mussurana.Business
{
    public interface IFarmService
    {
        /// <summary>
        /// The first page of the farms of the application and of its child applications, and how
        /// many there are in all.
        /// </summary>
        Task<FarmPageResponseModel> GetPageAsync(Guid applicationId, FarmQueryModel query);
    }

    public class FarmService : IFarmService
    {
        private readonly MussuranaPostgresDbContext _dbContext;
        private readonly ApplicationMngDataContext _applicationContext;

        public FarmService(MussuranaPostgresDbContext dbContext, ApplicationMngDataContext applicationContext)
        {
            _dbContext = dbContext;
            _applicationContext = applicationContext;
        }

        public async Task<FarmPageResponseModel> GetPageAsync(Guid applicationId, FarmQueryModel query)
        {
            var applicationIds = await _applicationContext.Applications.Where(x => x.ParentId == applicationId).Select(x => x.Id).ToListAsync();
            applicationIds.Add(applicationId);
            var farms = _dbContext.Farms.Where(x => applicationIds.Contains(x.ApplicationId));
            return new FarmPageResponseModel { TotalRecords = await farms.CountAsync(), Content = await farms.OrderBy(x => x.Id).Take(query.PageSize).ToListAsync() };
        }
    }
}
