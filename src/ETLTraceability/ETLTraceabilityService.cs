/*
 * Builds and reads per-application traceability statistics rows. GetAllAync narrows the query to
 * the caller's scope and hands it to the repository. RefreshAsync deletes the four statistic types
 * and then rebuilds them with the four Save methods, in order. Each Save method loads its source
 * data once for all requested applications and splits it per application in memory. It tags every
 * row with the ward code from GetWardCodeByApplicatonId and stores the rows through the
 * repository's SaveAsync, returning null when there is nothing to store.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.ApplicationMng.Db;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ProductTraceability.Business;
using GALREVAN.ProductTraceability.Business.Constants.ApplicationRoot;
using GALREVAN.ProductTraceability.Business.Models;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLTraceability;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLTraceability
{
    /// <summary>
    /// Dịch vụ lấy dữ liệu tình hình sử dụng
    /// </summary>
    public class ETLTraceabilityService : IETLTraceabilityService
    {
        /// <summary>
        /// Repository that reads, deletes and stores the ETLTraceabilityEntity statistic rows.
        /// </summary>
        private readonly IETLTraceabilityRepository _eTLTraceabilityRepository;
        private readonly ProductTraceability.Business.IPackagingLotService _packagingLotService;
        private readonly ProductTraceability.Business.IExecutionWorkService _executionWorkService;
        private readonly IGeneralRepository _generalRepository;
        /// <summary>
        /// Supplies ApplicationIdRoot, which owns the participant-count row and the product-type
        /// categories.
        /// </summary>
        private readonly ApplicationRoot _applicationRoot;
        /// <summary>
        /// Used only by GetWardCodeByApplicatonId to read application metadata.
        /// </summary>
        private readonly ApplicationMngDataContext _dbContext;

        /// <summary>
        /// Only stores the injected dependencies; none is checked for null.
        /// </summary>
        public ETLTraceabilityService(IETLTraceabilityRepository eTLTraceabilityRepository
            , ProductTraceability.Business.IPackagingLotService packagingLotService
            , ProductTraceability.Business.IExecutionWorkService executionWorkService
            , IGeneralRepository generalRepository
            , ApplicationRoot applicationRoot
            , ApplicationMngDataContext dbContext)
        {
            _eTLTraceabilityRepository = eTLTraceabilityRepository;
            _packagingLotService = packagingLotService;
            _executionWorkService = executionWorkService;
            _generalRepository = generalRepository;
            _applicationRoot = applicationRoot;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Lấy danh sách thống kê tình hình sử dụng
        /// </summary>
        public virtual async Task<IEnumerable<TraceabilityResponse>> GetAllAync(ETLTraceabilityQueryModel model, RequestUser actor)
        {
            // Kiểm tra nếu actor không phải là superUser thì thêm điều kiện lọc theo ApplicationId
            if (!actor.IsSuperUser)
            {
                // A non-super user with no roles is limited to their own application, replacing
                // any ApplicationIds the caller sent.
                if (actor.ListRoles == null || !actor.ListRoles.Any())
                {
                    model.ApplicationIds = new List<Guid>() { actor.ApplicationId };
                }
                else
                {
                    // Kiểm tra Application quản lý theo Ward
                    var wardCode = await _generalRepository.CheckRoleWardCodeAsync(actor.ListRoles);

                    // When the roles map to ward codes, the query is filtered by those codes, and
                    // ApplicationIds is left as the caller sent it; otherwise the user falls back
                    // to their own application.
                    if (wardCode != null && wardCode.Any())
                    {
                        model.WardCodes = wardCode;
                    }
                    else
                    {
                        model.ApplicationIds = new List<Guid>() { actor.ApplicationId };
                    }
                }
            }
            // Super users reach this call with the query model unchanged.
            return await _eTLTraceabilityRepository.GetAllAync(model);
        }
        /// <summary>
        /// Needed because every Save method returns null instead of an empty list when it has no
        /// rows to store.
        /// </summary>
        private void AddRangeIfNotNull(List<ETLTraceabilityEntity> list, IEnumerable<ETLTraceabilityEntity> items)
        {
            if (items != null)
            {
                list.AddRange(items);
            }
        }

        /// <summary>
        /// Update dữ liệu tình hình sử dụng
        /// </summary>
        public virtual async Task<IEnumerable<ETLTraceabilityEntity>> RefreshAsync(IEnumerable<Guid> applicationIds)
        {
            // All four statistic types of these applications, and the participating business
            // total under the root application, are deleted before any are rebuilt, so a failure
            // in a later Save step leaves those types empty rather than stale; applications left
            // out of the list keep their rows.
            await _eTLTraceabilityRepository.DeleteByTypeAsync(new List<string> { "total-statistics", "diary-month", "product-type", "qr-month" }, applicationIds);
            // SaveTotalstatisticsAsync adds a fresh root row on every refresh, so without this
            // delete each refresh would leave another root row beside the old one.
            await _eTLTraceabilityRepository.DeleteByTypeAsync(new List<string> { "total-statistics" }, new[] { _applicationRoot.ApplicationIdRoot });
            // Collects the stored rows of all four steps in call order: totals, diary months,
            // product types, QR months.
            List<ETLTraceabilityEntity> traceabilityEntity = new List<ETLTraceabilityEntity>();

            // The steps run one after another, and each reloads its own source data; for example,
            // SaveDiaryMonthAsync fetches again the packaging lots and work diary loaded here.
            AddRangeIfNotNull(traceabilityEntity, await SaveTotalstatisticsAsync(applicationIds));
            AddRangeIfNotNull(traceabilityEntity, await SaveDiaryMonthAsync(applicationIds));
            AddRangeIfNotNull(traceabilityEntity, await SaveProductTmplAsync(applicationIds));
            AddRangeIfNotNull(traceabilityEntity, await SaveQRMonthAsync(applicationIds));

            return traceabilityEntity;
        }

        /// <summary>
        /// Lưu dữ liệu thống kê tổng
        /// </summary>
        public async Task<IEnumerable<ETLTraceabilityEntity>> SaveTotalstatisticsAsync(IEnumerable<Guid> applicationIds)
        {
            // Lists every application under the root, regardless of applicationIds; their count
            // becomes the single participant figure.
            IEnumerable<GALREVAN.ApplicationMng.Entities.SystemApplication> enterprises = await _generalRepository.ListAllApplicationAsync(_applicationRoot.ApplicationIdRoot);
            IEnumerable<GALREVAN.QRService.Entities.QREntity> qrEntity = await _generalRepository.ListAllQRAsync(applicationIds);
            IEnumerable<GALREVAN.SProduction.Entities.Production> sProduction = await _generalRepository.ListAllSProductionAsync(applicationIds);
            PackagingLotListResponseModel packagingLots = await _packagingLotService.GetAllAppAsync(applicationIds, new PackagingLotQueryModel());
            ExecutionWorkListResponseModel workDiary = await _executionWorkService.GetAllAppAsync(applicationIds, new ExecutionWorkQueryModel());
            // Only templates of kind "product" are counted, the same set SaveProductTmplAsync
            // later groups by type.
            IEnumerable<GALREVAN.PIM.Entities.ProductTemplate> listProductTmpl = await _generalRepository.ListAllProductTemplateAsync(applicationIds, "product");

            List<ETLTraceabilityEntity> listTotalStatistics = new List<ETLTraceabilityEntity>();
            // This root row is always added, so the list is never empty and the method always
            // reaches SaveAsync.
            listTotalStatistics.Add(new ETLTraceabilityEntity()
            {
                Paramater1 = "Số DN/ HTX tham gia",
                Paramater2 = "cooperative-infomation",
                Values = enterprises.Count(),
                Type = "total-statistics",
                ApplicationId = _applicationRoot.ApplicationIdRoot,
            });

            // Each requested id adds four rows, so 3 ids give 1 + 3 × 4 = 13 rows; an id listed
            // twice gets its four rows twice.
            foreach (var applicationId in applicationIds)
            {
                // One database lookup per application id.
                string wardCode = await GetWardCodeByApplicatonId(applicationId);
                var listSProduction = sProduction.Where(x => x.ApplicationId == applicationId).ToList();
                var listQREntity = qrEntity.Where(x => x.ApplicationId == applicationId).ToList();
                var listProduct = listProductTmpl.Where(x => x.ApplicationId == applicationId).ToList();
                // Packaging lots and work entries are matched through their Info.ApplicationId.
                var listPackagingLot = packagingLots.Data.Where(x => x.Info.ApplicationId == applicationId).ToList();
                var listExecutionWork = workDiary.Data.Where(x => x.Info.ApplicationId == applicationId).ToList();

                listTotalStatistics.AddRange(new List<ETLTraceabilityEntity>
                {
                    new ETLTraceabilityEntity()
                    {
                        // Of the four rows only the QR row sets Paramater2; the diary row adds
                        // both sources, so 5 packaging lots and 7 work entries give 12.
                        Paramater1 = "Tổng số sản phẩm",
                        Values = listProduct.Count(),
                        Type = "total-statistics",
                        WardCode = wardCode,
                        ApplicationId = applicationId,
                    },
                    new ETLTraceabilityEntity()
                    {
                        Paramater1 = "Tổng số tem đã kích hoạt",
                        Paramater2 = "product-infomation",
                        Values = listQREntity.Count(),
                        Type = "total-statistics",
                        WardCode = wardCode,
                        ApplicationId = applicationId,
                    },
                    new ETLTraceabilityEntity()
                    {
                        Paramater1 = "Tổng số nhật ký sản xuất",
                        Values = listPackagingLot.Count + listExecutionWork.Count,
                        Type = "total-statistics",
                        WardCode = wardCode,
                        ApplicationId = applicationId,
                    },
                    new ETLTraceabilityEntity()
                    {
                        Paramater1 = "Tổng số lô sản xuất",
                        Values = listSProduction.Count(),
                        Type = "total-statistics",
                        WardCode = wardCode,
                        ApplicationId = applicationId,
                    }
                });
            }
            if (listTotalStatistics != null && listTotalStatistics.Any())
            {
                return await _eTLTraceabilityRepository.SaveAsync(listTotalStatistics);
            }
            return null;
        }

        /// <summary>
        /// Lưu dữ liệu thống kê nhật ký theo tháng
        /// </summary>
        public virtual async Task<IEnumerable<ETLTraceabilityEntity>> SaveDiaryMonthAsync(IEnumerable<Guid> applicationIds)
        {
            // Shared buffer reused for each application and cleared at the start of every pass.
            List<DateTime> listRecord = new List<DateTime>();
            // Month numbers 1 to 12, used to give every year a full set of months.
            List<int> allMonths = Enumerable.Range(1, 12).ToList();
            List<ETLTraceabilityEntity> listDiaryMonth = new List<ETLTraceabilityEntity>();

            // Loaded once for all applications and filtered per application below.
            var packagingLots = await _packagingLotService.GetAllAppAsync(applicationIds, new PackagingLotQueryModel());
            var workDiary = await _executionWorkService.GetAllAppAsync(applicationIds, new ExecutionWorkQueryModel());

            foreach (var applicationId in applicationIds)
            {
                string wardCode = await GetWardCodeByApplicatonId(applicationId);
                // Packaging lots without a PackagingDate are dropped and count in no month.
                var listPackagingLots = packagingLots.Data
                    .Where(x => x.Info.ApplicationId == applicationId)
                    .Select(x => x.Info.PackagingDate)
                    .Where(d => d != null)
                    .Select(d => d.Value)
                    .ToList();
                // Every work entry contributes its ExecutionDate as is.
                var listWorkDiarys = workDiary.Data
                    .Where(x => x.Info.ApplicationId == applicationId)
                    .Select(x => x.Info.ExecutionDate)
                    .ToList();

                //add ngày vào listRecord
                listRecord.Clear();
                listRecord.AddRange(listPackagingLots);
                listRecord.AddRange(listWorkDiarys);
                //Lọc ra các năm trong list
                var years = listRecord
                    .Select(d => d.Year)
                    .Distinct()
                    .ToList();
                //Gom nhóm listRecord theo tháng
                var listData = listRecord
                    .GroupBy(r => new { r.Year, r.Month })
                    .Select(g => new { g.Key.Year, g.Key.Month, Count = g.Count() })
                    .OrderBy(x => x.Year)
                    .ThenBy(x => x.Month)
                    .ToList();
                //Thêm year và month vào, gán count với giá trị 0 nếu trong listData chưa có
                var list = years
                    .SelectMany(year => allMonths.Select(month => new { Year = year, Month = month }))
                    .GroupJoin(listData,
                        ym => new { ym.Year, ym.Month },
                        data => new { data.Year, data.Month },
                        (ym, dataGroup) => new
                        {
                            ym.Year,
                            ym.Month,
                            Count = dataGroup.FirstOrDefault()?.Count ?? 0
                        })
                        .ToList();
                // Only years with at least one record appear, each with all twelve months, with
                // zero where nothing matched. Dates of 2023-03, 2023-03 and 2024-01 give 24 rows:
                // March 2023 = 2, January 2024 = 1, the other 22 = 0. An application with no dated
                // records gets no rows.
                foreach (var item in list)
                {
                    // Paramater1 holds the month label with its number and Paramater2 the year as
                    // text, so a row is identified by both together.
                    listDiaryMonth.Add(new ETLTraceabilityEntity
                    {
                        Paramater1 = "Tháng " + item.Month,
                        Paramater2 = item.Year.ToString(),
                        Values = item.Count,
                        Type = "diary-month",
                        WardCode = wardCode,
                        ApplicationId = applicationId,
                    });
                }
            }
            // Reached with an empty list only when no requested application had any dated record;
            // the method then returns null.
            if (listDiaryMonth != null && listDiaryMonth.Any())
            {
                return await _eTLTraceabilityRepository.SaveAsync(listDiaryMonth);
            }
            return null;
        }

        /// <summary>
        /// Lưu dữ liệu thống kê loại sản phẩm
        /// </summary>
        public virtual async Task<IEnumerable<ETLTraceabilityEntity>> SaveProductTmplAsync(IEnumerable<Guid> applicationIds)
        {
            List<ETLTraceabilityEntity> listProductTmplStatistic = new List<ETLTraceabilityEntity>();
            // The categories come from the root application only, so every application is counted
            // against the same category list.
            var listCategories = await _generalRepository.ListAllCategoriesAsync(new Guid[] { _applicationRoot.ApplicationIdRoot }, new List<string> { "product-type" });
            var listProductTmpl = await _generalRepository.ListAllProductTemplateAsync(applicationIds, "product");

            // If no application has any product template, no rows are built, not even zero rows,
            // and the method returns null.
            if (listProductTmpl != null && listProductTmpl.Any())
            {
                foreach (var applicationId in applicationIds)
                {
                    // Builds one row per application and category, zeros included, so 2
                    // applications and 5 categories give 10 rows.
                    foreach (var category in listCategories)
                    {
                        // Sits inside the category loop, so the ward code is queried once per
                        // application-and-category pair.
                        string wardCode = await GetWardCodeByApplicatonId(applicationId);
                        // Compares the first metadata field named ProductType, by exact string
                        // equality, with the category Id in lowercase hyphenated form. A template
                        // without that field, or with a value matching no category, is counted in
                        // no row.
                        var productTemplates = listProductTmpl.Where(x => x.ApplicationId == applicationId && x.MetadataContentObjs.FirstOrDefault(m => m.FieldName == "ProductType")?.FieldValues == category.Id.ToString());

                        // The category name is the row label; Paramater2 stays unset.
                        listProductTmplStatistic.Add(new ETLTraceabilityEntity
                        {
                            Paramater1 = category.Name,
                            Values = productTemplates.Count(),
                            Type = "product-type",
                            WardCode = wardCode,
                            ApplicationId = applicationId
                        });
                    }
                }
            }
            // Empty only when the template check above failed or there were no categories or
            // application ids.
            if (listProductTmplStatistic != null && listProductTmplStatistic.Any())
            {
                return await _eTLTraceabilityRepository.SaveAsync(listProductTmplStatistic);
            }
            return null;
        }
        /// <summary>
        /// Gives the ward code every Save method stamps on its rows, read from the application's
        /// metadata.
        /// </summary>
        public async Task<string> GetWardCodeByApplicatonId(Guid applicationId)
        {
            // Takes the first application with this Id; none found yields null.
            var application = await _dbContext.Applications.FirstOrDefaultAsync(x => x.Id == applicationId);
            // Returns the value stored under "fieldValues", or null when the application or its
            // MetadataObj is missing; rows then carry a null WardCode.
            return application?.MetadataObj?["fieldValues"];
        }


        /// <summary>
        /// Lưu dữ liệu thống kê tem theo tháng
        /// </summary>
        public virtual async Task<IEnumerable<ETLTraceabilityEntity>> SaveQRMonthAsync(IEnumerable<Guid> applicationIds)
        {
            // Rows of every application are gathered here and stored in one SaveAsync call.
            List<ETLTraceabilityEntity> listQRMonth = new List<ETLTraceabilityEntity>();
            List<int> allMonths = Enumerable.Range(1, 12).ToList();
            // Loaded once for all applications and filtered per application below.
            var qrEntities = await _generalRepository.ListAllQRAsync(applicationIds);
            // Each application is handled like SaveDiaryMonthAsync handles diary dates, but
            // buckets QR entities by LastModifiedOnDate.
            foreach (var applicationId in applicationIds)
            {
                // One database lookup per application id.
                string wardCode = await GetWardCodeByApplicatonId(applicationId);
                // This filtered sequence is not materialized, so it is enumerated again for the
                // year list and for the grouping.
                var listModifiedDate = qrEntities
                    .Where(x => x.ApplicationId == applicationId)
                    .Select(x => x.LastModifiedOnDate)
                    .Where(d => d != null);

                // A QR entity with a null LastModifiedOnDate is left out, as packaging lots with no
                // date are in SaveDiaryMonthAsync, so it appears in no row.
                var years = listModifiedDate.Select(d => d?.Year ?? 0).Distinct().ToList();
                // Groups dates by year and month; the zero fallbacks are never reached because
                // null dates were filtered out above.
                var listData = listModifiedDate
                    .GroupBy(r => new { Year = r?.Year ?? 0, Month = r?.Month ?? 0 })
                    .Select(g => new { g.Key.Year, g.Key.Month, Count = g.Count() })
                    .OrderBy(x => x.Year)
                    .ThenBy(x => x.Month)
                    .ToList();

                // Zero-fills each year that has data: entities modified in 2024-05 and 2024-07
                // give 12 rows, with May and July at 1 and the rest at 0.
                var list = years
                    .SelectMany(year => allMonths.Select(month => new { Year = year, Month = month }))
                    .GroupJoin(listData,
                        ym => new { ym.Year, ym.Month },
                        data => new { data.Year, data.Month },
                        (ym, dataGroup) => new
                        {
                            ym.Year,
                            ym.Month,
                            Count = dataGroup.FirstOrDefault()?.Count ?? 0
                        })
                        .ToList();
                // list is empty only when the application has no dated QR entities; in that case
                // no qr-month rows are written for it.
                if (list != null && list.Any())
                {
                    // Labels follow the diary rows: the month label with its number in Paramater1
                    // and the year in Paramater2.
                    foreach (var item in list)
                    {
                        listQRMonth.Add(new ETLTraceabilityEntity
                        {
                            Paramater1 = "Tháng " + item.Month,
                            Paramater2 = item.Year.ToString(),
                            Values = item.Count,
                            Type = "qr-month",
                            WardCode = wardCode,
                            ApplicationId = applicationId
                        });
                    }
                }
            }
            // Empty only when no requested application had a dated QR entity; the method then
            // returns null.
            if (listQRMonth != null && listQRMonth.Any())
            {
                return await _eTLTraceabilityRepository.SaveAsync(listQRMonth);
            }
            return null;
        }
    }

}
