// Stand-in for the maker's file-management service (GALREVAN.FileManagementService.*): nodes (reports,
// villages...) in table VirtualFolders with their metadata as JSON, and one row per metadata field in
// table MetadataEntities. It shares the extend database, whose T-SQL reads those two tables.
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using Microsoft.EntityFrameworkCore;
using StandIns;

namespace GALREVAN.FileManagementService.Entities
{
    /// <summary>
    /// A node of one type with its metadata fields.
    /// </summary>
    public class NodeEntity : BaseEntity
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public List<MetaField> MetadataObj { get; set; }
    }

    /// <summary>
    /// One metadata field of a node, as a row.
    /// </summary>
    public class MetadataEntity
    {
        public Guid Id { get; set; }
        public Guid NodeId { get; set; }
        public Guid ApplicationId { get; set; }
        public string MetaFieldName { get; set; }
        public string StringValue { get; set; }
    }
}

namespace GALREVAN.FileManagementService.Models
{
    public class NodeQueryModel
    {
        public int PageSize { get; set; }
        public string Type { get; set; }
    }

    public class NodeFullResponseModel
    {
        public Guid Id { get; set; }
        public List<MetaField> MetadataObj { get; set; }
    }

    public class NodePageResponseModel
    {
        public List<NodeFullResponseModel> Content { get; set; }
    }
}

namespace GALREVAN.FileManagementService.DB
{
    public class FileMngDataContext : DbContext
    {
        public FileMngDataContext(DbContextOptions<FileMngDataContext> options) : base(options)
        {
        }

        public DbSet<NodeEntity> NodeEntities { get; set; }
        public DbSet<MetadataEntity> MetadataEntities { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<NodeEntity>().ToTable("VirtualFolders").Property(x => x.MetadataObj).AsJson();
            modelBuilder.Entity<MetadataEntity>().ToTable("MetadataEntities");
        }
    }
}

namespace GALREVAN.FileManagementService.Business
{
    public interface INodeService
    {
        /// <summary>
        /// The application's nodes of the query's type that are not deleted, at most PageSize of them.
        /// </summary>
        Task<NodePageResponseModel> GetNodesByUserAsync(Guid applicationId, RequestUser actor, NodeQueryModel query);

        /// <summary>
        /// Adds the node (a new Id when it has none) or updates it, with its metadata rows.
        /// </summary>
        Task<NodeFullResponseModel> SaveAsync(Guid applicationId, NodeEntity node, RequestUser actor);
    }

    public class NodeService : INodeService
    {
        private readonly FileMngDataContext _dbContext;

        public NodeService(FileMngDataContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<NodePageResponseModel> GetNodesByUserAsync(Guid applicationId, RequestUser actor, NodeQueryModel query)
        {
            var nodes = _dbContext.NodeEntities.Where(x => x.ApplicationId == applicationId && !x.IsDeleted);
            if (!string.IsNullOrEmpty(query.Type))
            {
                nodes = nodes.Where(x => x.Type == query.Type);
            }
            if (query.PageSize > 0)
            {
                nodes = nodes.Take(query.PageSize);
            }
            return new NodePageResponseModel { Content = (await nodes.ToListAsync()).Select(ToResponse).ToList() };
        }

        public async Task<NodeFullResponseModel> SaveAsync(Guid applicationId, NodeEntity node, RequestUser actor)
        {
            var stored = node.Id == Guid.Empty ? null : await _dbContext.NodeEntities.FirstOrDefaultAsync(x => x.Id == node.Id);
            if (stored == null)
            {
                stored = node;
                stored.Id = node.Id == Guid.Empty ? Guid.NewGuid() : node.Id;
                stored.CreatedOnDate = DateTime.UtcNow;
                stored.CreatedByUserId = actor.UserId;
                _dbContext.NodeEntities.Add(stored);
            }
            else
            {
                stored.Code = node.Code;
                stored.Name = node.Name;
                stored.Type = node.Type;
                stored.MetadataObj = node.MetadataObj;
            }
            stored.ApplicationId = applicationId;
            stored.LastModifiedOnDate = DateTime.UtcNow;
            stored.LastModifiedByUserId = actor.UserId;

            _dbContext.MetadataEntities.RemoveRange(_dbContext.MetadataEntities.Where(x => x.NodeId == stored.Id));
            _dbContext.MetadataEntities.AddRange((stored.MetadataObj ?? new List<MetaField>()).Select(x => new MetadataEntity
            {
                Id = Guid.NewGuid(),
                NodeId = stored.Id,
                ApplicationId = applicationId,
                MetaFieldName = x.FieldName,
                StringValue = x.FieldValues
            }));
            await _dbContext.SaveChangesAsync();
            return ToResponse(stored);
        }

        private static NodeFullResponseModel ToResponse(NodeEntity node)
        {
            return new NodeFullResponseModel { Id = node.Id, MetadataObj = node.MetadataObj };
        }
    }
}
