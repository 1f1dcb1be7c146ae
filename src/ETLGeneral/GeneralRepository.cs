/*
 * Keeps derived statistic rows (the ETLGeneral set) in the traceability database and lists the
 * source records that feed them from the QR, product-template, production, category, partner,
 * node, application and ward stores. GetAllAync reads rows of one type, filters them by ward and
 * application, maps them to label/type/value responses and sums values that share a label and
 * type. DeleteByTypeAsync and SaveAsync both commit on the same traceability context, so their
 * changes are written at once rather than batched with later work. The list methods only read and
 * return matches for the given application ids, most of them leaving out soft-deleted records.
 */
using GALREVAN.ApplicationMng.Business;
using GALREVAN.ApplicationMng.Business.Models;
using GALREVAN.ApplicationMng.Entities;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.DbSqlServer;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.PIM.DB;
using GALREVAN.PIM.Entities;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using GALREVAN.QRService.DB;
using GALREVAN.QRService.Entities;
using GALREVAN.SProduction.DB;
using GALREVAN.SProduction.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral
{
    public class GeneralRepository : IGeneralRepository
    {
        /// <summary>
        /// Holds the statistic rows; it is the only context this class writes to.
        /// </summary>
        private readonly BaseServiceDbContext _dbBaseContext;
        private readonly TraceabilityExtendDbConext _dbContext;
        private readonly FileMngDataContext _dbNodeContext;
        private readonly QRServiceDbContext _dataQRContext;
        private readonly PIMServiceDbContext _dbPIMContext;
        private readonly SProductionDbContext _dbProductionContext;
        private readonly DictionarySqlDbContext _dataContext;
        private readonly IApplicationRepository _applicationRepository;
        /// <summary>
        /// Used only by ListAllNodeAsync, to open a fresh scope for its diagnostic retry.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public GeneralRepository(BaseServiceDbContext dbBaseContext, FileMngDataContext dbNodeContext,
            DictionarySqlDbContext dataContext,TraceabilityExtendDbConext dbContext, QRServiceDbContext dataQRContext, 
            PIMServiceDbContext dbPIMContext, SProductionDbContext dbProductionContext, 
            IApplicationRepository applicationRepository, IServiceProvider serviceProvider)
        {
            _dbBaseContext = dbBaseContext;
            _dbNodeContext = dbNodeContext;
            _dataQRContext = dataQRContext;
            _dataContext = dataContext;
            _dbProductionContext = dbProductionContext;
            _dbPIMContext = dbPIMContext;
            _dbContext = dbContext;
            _applicationRepository = applicationRepository;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Worked case: rows (Paramater1 "A", Paramater2 "x", Values 3), ("A", "x", 4) and ("B",
        /// "x", 1) come back as A/x/7 and B/x/1; no stored rows gives an empty list.
        /// </summary>
        public virtual async Task<IEnumerable<ETLGenteralResponse>> GetAllAync(ETLGeneralQueryModel model)
        {
            var generals = new List<ETLGenteralResponse>();
            // Every row of the type is loaded first; the ward and application filters below then
            // run in memory on that list.
            var data = await _dbContext.ETLGeneral
                .Where(x => x.Type == model.Type)
                .ToListAsync();
            // A null filter list means no filtering on that field. An empty ward list, as a user
            // whose roles are no wards gets, matches no row; an empty application list filters
            // nothing.
            if (model.WardCodes != null)
            {
                data = data.Where(x => model.WardCodes.Contains(x.WardCode)).ToList();
            }
            if (model.ApplicationIds != null && model.ApplicationIds.Any())
            {
                data = data.Where(x => model.ApplicationIds.Contains(x.ApplicationId)).ToList();
            }
            // The mapper returns null rather than an empty list when nothing is left after
            // filtering, so the null check below is needed.
            var result = MappiangETLGeneral(data);
            if (result != null && result.Any())
            {
                // Grouping on the anonymous key merges responses whose label and type are both
                // equal, with null counting as a value of its own.
                var sumResult = result.GroupBy(item => new
                {
                    item.Label,
                    item.Type
                })
                .Select(group => new
                {
                    Label = group.Key?.Label,
                    Value = group.Sum(item => item.Value),
                    Type = group.Key?.Type
                });
                foreach (var item in sumResult)
                {
                    generals.Add(new ETLGenteralResponse
                    {
                        Label = item.Label,
                        Type = item.Type,
                        Value = item.Value
                    });
                }
            }
            return generals;
        }

        /// <summary>
        /// Only rows whose type and application id are both in the given lists are removed; if
        /// either list is empty nothing matches, nothing is saved and the result is null.
        /// </summary>
        public virtual async Task<IEnumerable<ETLGenteralResponse>> DeleteByTypeAsync(IEnumerable<string> types, IEnumerable<Guid> applicationIds)
        {
            var deleteGeneral = _dbContext.ETLGeneral
                .Where(x => types.Contains(x.Type) && applicationIds.Contains(x.ApplicationId)).ToList();
            if (deleteGeneral.Any())
            {
                _dbContext.ETLGeneral.RemoveRange(deleteGeneral);
                _dbContext.SaveChanges();
            }
            // The removed entities still hold their values after the save, so callers get back
            // what was deleted.
            return MappiangETLGeneral(deleteGeneral);
        }

        /// <summary>
        /// Copies Paramater1 into Label, Paramater2 into Type and Values into Value, one response
        /// per row in input order; null or empty input yields null.
        /// </summary>
        public static IEnumerable<ETLGenteralResponse> MappiangETLGeneral(IEnumerable<ETLGeneralEntity> generals)
        {
            if (generals != null && generals.Any())
            {
                var result = new List<ETLGenteralResponse>();
                foreach (var item in generals)
                {
                    result.Add(new ETLGenteralResponse
                    {
                        Label = item.Paramater1,
                        Value = item.Values,
                        Type = item?.Paramater2
                    });
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Delegates to the application repository, asking for applications whose parent is the
        /// given id.
        /// </summary>
        public virtual async Task<IEnumerable<SystemApplication>> ListAllApplicationAsync(Guid applicationId)
        {
            return await _applicationRepository.ListAsync(new ApplicationQueryModel
            {
                ParentId = applicationId,
            });
        }

        public virtual async Task<IEnumerable<QREntity>> ListAllQRAsync(IEnumerable<Guid> applicationIds)
        {
            // Only active QR records are returned; an empty id list matches nothing.
            return await _dataQRContext.QREntities.Where(x => applicationIds.Contains(x.ApplicationId) && x.IsActive == true)
                .ToListAsync();
        }

        /// <summary>
        /// Filters on application, exact template type and not deleted.
        /// </summary>
        public virtual async Task<IEnumerable<ProductTemplate>> ListAllProductTemplateAsync(IEnumerable<Guid> applicationIds, string type)
        {
            return await _dbPIMContext.ProductTemplates
                .Where(x => applicationIds.Contains(x.ApplicationId) && x.Type == type 
                && !x.IsDeleted).ToListAsync();
        }

        public virtual async Task<IEnumerable<Production>> ListAllSProductionAsync(IEnumerable<Guid> applicationIds)
        {
            return await _dbProductionContext.Productions.Where(x => applicationIds.Contains(x.ApplicationId)).ToListAsync();
        }

        /// <summary>
        /// A record must match both an application id and one of the given types.
        /// </summary>
        public virtual async Task<IEnumerable<BaseCategoryEntity>> ListAllCategoriesAsync(IEnumerable<Guid> applicationIds, List<string> types)
        {
            return await _dbBaseContext.Categories
                .Where(x => applicationIds.Contains(x.ApplicationId) &&
                types.Contains(x.Type) && !x.IsDeleted).ToListAsync();
        }

        public virtual async Task<IEnumerable<ResPartnerEntity>> ListAllRespartnerAsync(IEnumerable<Guid> applicationIds, List<string> types)
        {
            return await _dbBaseContext.ResPartner.Where(x => applicationIds.Contains(x.ApplicationId) &&
            types.Contains(x.Type) && !x.IsDeleted).ToListAsync();
        }

        /// <summary>
        /// On failure the database name and error are written out, and the same query is retried on
        /// a context from a new scope only to log its row count, or its error if it fails too; the
        /// original exception is always rethrown.
        /// </summary>
        public virtual async Task<IEnumerable<NodeEntity>> ListAllNodeAsync(IEnumerable<Guid> applicationIds, string type)
        {
            try
            {
                return await _dbNodeContext.NodeEntities.Where(x => applicationIds.Contains(x.ApplicationId) && x.Type == type && !x.IsDeleted).ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("_dbNodeContext: " + _dbNodeContext.Database.GetDbConnection().Database);
                Console.WriteLine("ex:" + ex.Message);
                try
                {
                    using (var scope = _serviceProvider.CreateScope())
                    {
                        var nodeContext = scope.ServiceProvider.GetRequiredService<FileMngDataContext>();
                        var data = await nodeContext.NodeEntities.Where(x => applicationIds.Contains(x.ApplicationId) && x.Type == type && !x.IsDeleted).ToListAsync();
                        Console.WriteLine("dataCount: " + data.Count.ToString());
                    }
                }
                catch (Exception retryEx)
                {
                    Console.WriteLine("retry ex:" + retryEx.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns the given codes that exist in the ward table, in the order the database returns
        /// them; unknown codes are dropped, and a code stored on several ward rows appears once per
        /// row.
        /// </summary>
        public async Task<List<string>> CheckRoleWardCodeAsync(List<string> codes)
        {
            var wards = await _dataContext.WardV2s.Where(x => codes.Contains(x.WardCode)).ToListAsync();
            return wards.Select(x => x.WardCode).ToList();
        }

        [Obsolete("Use CheckRoleWardCodeAsync instead.")]
        public Task<List<string>> CheckRoleCodeDistrictAsync(List<string> codes)
        {
            return CheckRoleWardCodeAsync(codes);
        }

        /// <summary>
        /// All rows are added to the context and written in one save.
        /// </summary>
        public virtual async Task<IEnumerable<ETLGeneralEntity>> SaveAsync(IEnumerable<ETLGeneralEntity> generals)
        {
            var updates = new List<ETLGeneralEntity>();
            foreach (var item in generals)
            {
                _dbContext.ETLGeneral.Add(item);
                updates.Add(item);
            }
            // An empty input writes zero rows and so throws, as does a save that reports no
            // changes.
            if (await _dbContext.SaveChangesAsync() <= 0) throw new System.Exception("General updated failed.");
            return updates;
        }
    }
}
