// Stand-in for the maker's traceability service (GALREVAN.ProductTraceability.Business): packaging
// lots and execution works (production diaries) in its own SQLite database, and the root application.
using GALREVAN.ProductTraceability.Business.Models;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.ProductTraceability.Business.Constants.ApplicationRoot
{
    /// <summary>
    /// The root application, under which the businesses and ward offices are.
    /// </summary>
    public class ApplicationRoot
    {
        public Guid ApplicationIdRoot { get; set; }
    }
}

namespace GALREVAN.ProductTraceability.Business.Models
{
    public class PackagingLot
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public DateTime? PackagingDate { get; set; }
    }

    public class ExecutionWork
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public DateTime ExecutionDate { get; set; }
    }

    public class PackagingLotQueryModel
    {
    }

    public class ExecutionWorkQueryModel
    {
    }

    public class PackagingLotResponseModel
    {
        public PackagingLot Info { get; set; }
    }

    public class ExecutionWorkResponseModel
    {
        public ExecutionWork Info { get; set; }
    }

    public class PackagingLotListResponseModel
    {
        public List<PackagingLotResponseModel> Data { get; set; }
    }

    public class ExecutionWorkListResponseModel
    {
        public List<ExecutionWorkResponseModel> Data { get; set; }
    }
}

namespace GALREVAN.ProductTraceability.Business
{
    public class TraceabilityDataContext : DbContext
    {
        public TraceabilityDataContext(DbContextOptions<TraceabilityDataContext> options) : base(options)
        {
        }

        public DbSet<PackagingLot> PackagingLots { get; set; }
        public DbSet<ExecutionWork> ExecutionWorks { get; set; }
    }

    public interface IPackagingLotService
    {
        /// <summary>
        /// The packaging lots of those applications.
        /// </summary>
        Task<PackagingLotListResponseModel> GetAllAppAsync(IEnumerable<Guid> applicationIds, PackagingLotQueryModel query);
    }

    public interface IExecutionWorkService
    {
        /// <summary>
        /// The execution works of those applications.
        /// </summary>
        Task<ExecutionWorkListResponseModel> GetAllAppAsync(IEnumerable<Guid> applicationIds, ExecutionWorkQueryModel query);
    }

    public class PackagingLotService : IPackagingLotService
    {
        private readonly TraceabilityDataContext _dbContext;

        public PackagingLotService(TraceabilityDataContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<PackagingLotListResponseModel> GetAllAppAsync(IEnumerable<Guid> applicationIds, PackagingLotQueryModel query)
        {
            var lots = await _dbContext.PackagingLots.Where(x => applicationIds.Contains(x.ApplicationId)).ToListAsync();
            return new PackagingLotListResponseModel { Data = lots.Select(x => new PackagingLotResponseModel { Info = x }).ToList() };
        }
    }

    public class ExecutionWorkService : IExecutionWorkService
    {
        private readonly TraceabilityDataContext _dbContext;

        public ExecutionWorkService(TraceabilityDataContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<ExecutionWorkListResponseModel> GetAllAppAsync(IEnumerable<Guid> applicationIds, ExecutionWorkQueryModel query)
        {
            var works = await _dbContext.ExecutionWorks.Where(x => applicationIds.Contains(x.ApplicationId)).ToListAsync();
            return new ExecutionWorkListResponseModel { Data = works.Select(x => new ExecutionWorkResponseModel { Info = x }).ToList() };
        }
    }
}
