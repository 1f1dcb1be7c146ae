// Stand-in for the maker's dictionary service (GALREVAN.Dictionary.*): wards and districts in its own
// SQLite database.
using GALREVAN.Dictionary.DbSqlServer;
using GALREVAN.Dictionary.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Dictionary.Entities
{
    public class WardV2
    {
        public Guid Id { get; set; }
        public string WardCode { get; set; }
        public string Name { get; set; }
        public string ProvinceCode { get; set; }
    }

    public class District
    {
        public Guid Id { get; set; }
        public string MaQuanHuyen { get; set; }
        public string MaTinhThanhPho { get; set; }
    }
}

namespace GALREVAN.Dictionary.DbSqlServer
{
    public class DictionarySqlDbContext : DbContext
    {
        public DictionarySqlDbContext(DbContextOptions<DictionarySqlDbContext> options) : base(options)
        {
        }

        public DbSet<WardV2> WardV2s { get; set; }
        public DbSet<District> Districts { get; set; }
    }
}

namespace GALREVAN.Dictionary.Business.ProvinceV2
{
    public interface IWardV2Repository
    {
        /// <summary>
        /// The wards of the province with that code.
        /// </summary>
        Task<IEnumerable<WardV2>> FindByProvideCodeAsync(string code);
    }

    public class WardV2Repository : IWardV2Repository
    {
        private readonly DictionarySqlDbContext _dbContext;

        public WardV2Repository(DictionarySqlDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<IEnumerable<WardV2>> FindByProvideCodeAsync(string code)
        {
            return await _dbContext.WardV2s.Where(x => x.ProvinceCode == code).ToListAsync();
        }
    }
}
