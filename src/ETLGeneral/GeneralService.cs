/*
 * Builds and reads precomputed statistic rows (ETLGeneralEntity) that count cooperatives, craft
 * villages, rural industry bases, farming areas and farms per ward, using the wards whose
 * ProvinceCode is "20". RefreshAsync deletes the old rows and then runs the four Save methods in
 * order. Each Save method loads its records through the repository, counts them per ward with the
 * private matchers, and saves its rows with its own SaveAsync call. A Save method returns null
 * instead of an empty set when it built no rows. GetAllAync reads the stored rows back by type and
 * limits them to the caller's ward codes.
 */
using GALREVAN.ApplicationMng.Db;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.DbSqlServer;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Identity.Business;
using GALREVAN.ProductTraceability.Business.Constants.ApplicationRoot;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using GALREVAN.Mussurana.Business;
using GALREVAN.Mussurana.Models;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities;
using Microsoft.EntityFrameworkCore;
using System.Reflection;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;

/// <summary>
/// Holds only injected services and no state between calls. The dictionary context supplies wards,
/// and the application-management context supplies each application's ward code.
/// </summary>
public class GeneralService : IGeneralService
{
    private readonly IGeneralRepository _generalRepository;
    private readonly DictionarySqlDbContext _dataContext;
    /// <summary>
    /// Gives the root application id. Farms are fetched under this id, and the farm total row is
    /// stored under it.
    /// </summary>
    private readonly ApplicationRoot _applicationRoot;
    private readonly IFarmService _farmService;
    private readonly ApplicationMngDataContext _dbContext;

    public GeneralService(
        IGeneralRepository generalRepository,
        DictionarySqlDbContext dataContext,
        ApplicationRoot applicationRoot, ApplicationMngDataContext dbContext, IApplicationService applicationService, IFarmService farmService)
    {
        _generalRepository = generalRepository;
        _dataContext = dataContext;
        _farmService = farmService;
        _dbContext = dbContext;
        _applicationRoot = applicationRoot;
    }

    public virtual async Task<IEnumerable<ETLGenteralResponse>> GetAllAync(string type, RequestUser actor)
    {
        // Only the type is set here. Super users leave WardCodes at its default.
        var queryModel = new ETLGeneralQueryModel { Type = type };
        // Super users get no ward filter. Other users are limited to those of their role codes
        // that exist as ward codes, and if none exist the filter list is empty and matches no row.
        if (!actor.IsSuperUser)
        {
            queryModel.WardCodes = await CheckRoleWardCodeAsync(actor.ListRoles);
        }

        return await _generalRepository.GetAllAync(queryModel);
    }

    /// <summary>
    /// Returns the rows saved by the four builds, concatenated in call order. A build that produced
    /// nothing adds nothing.
    /// </summary>
    public virtual async Task<IEnumerable<ETLGeneralEntity>> RefreshAsync(IEnumerable<Guid> applicationIds)
    {
        // All four statistic types of these applications, the group-enterprise and
        // operational-status rows, which carry no application, and the farm total under the root
        // application are deleted before any is rebuilt. If a later step throws, the deleted
        // rows stay gone and only the steps that already finished have been saved.
        await _generalRepository.DeleteByTypeAsync(new List<string>
        {
            "total-statistics",
            "enterprise-type-by-districts",
            "group-enterprise",
            "operational-status"
        }, applicationIds);
        // The farm total row is saved under the root application rather than under the given ids,
        // so it has to be deleted in its own call.
        await _generalRepository.DeleteByTypeAsync(new List<string> { "total-statistics" }, new[] { _applicationRoot.ApplicationIdRoot });
        await _generalRepository.DeleteByTypeAsync(new List<string> { "group-enterprise", "operational-status" }, new[] { Guid.Empty });

        var generals = new List<ETLGeneralEntity>();

        AddRangeIfNotNull(
            generals,
            await SaveTotalstatisticsAsync(applicationIds));

        AddRangeIfNotNull(
            generals,
            await SaveEnterpriseTypeAsync(applicationIds));

        AddRangeIfNotNull(
            generals,
            await SaveGroupTypeEnterpriseSync(applicationIds));

        AddRangeIfNotNull(
            generals,
            await SaveActiveEnterpriseSync(applicationIds));

        return generals;
    }

    /// <summary>
    /// Needed because each Save method returns null rather than an empty sequence when it built no
    /// rows.
    /// </summary>
    private static void AddRangeIfNotNull(
        List<ETLGeneralEntity> list,
        IEnumerable<ETLGeneralEntity>? items)
    {
        if (items is not null)
        {
            list.AddRange(items);
        }
    }
    /// <summary>
    /// Builds "total-statistics" rows in two shapes. For an application with no ward code, it adds
    /// four rows per ward, each counting that application's records located in the ward. For an
    /// application with a ward code, it adds three unfiltered totals under that code and no
    /// farming-area row. One farm total under the root application is always added. Example: two
    /// applications, one without a ward code, and 30 wards give 4×30 + 3 + 1 = 124 rows.
    /// </summary>
    public async Task<IEnumerable<ETLGeneralEntity>> SaveTotalstatisticsAsync(IEnumerable<Guid> applicationIds)
    {
        var cooperatives = await _generalRepository.ListAllRespartnerAsync(
            applicationIds,
            new List<string> { "cooperative-infomation" });

        // Only TotalRecords is read from this page, so the default page size does not affect the
        // farm count.
        var farms = await _farmService.GetPageAsync(_applicationRoot.ApplicationIdRoot, new FarmQueryModel());

        var craftVillages = await _generalRepository.ListAllNodeAsync(applicationIds, "craft-village-information");

        var craftVillageIndustryInfos = await _generalRepository.ListAllRespartnerAsync(
            applicationIds,
            new List<string> { "craft-village-industry-base" });

        var farmingAreas = await _generalRepository.ListAllCategoriesAsync(
            applicationIds,
            new List<string> { "farming-area" });

        var wards = await ListAllWardByProvincialCode("20");

        var listTotalStatistics = new List<ETLGeneralEntity>();

        foreach (var applicationId in applicationIds)
        {
            // This runs one application lookup per application in the loop.
            var applicationWardCode = await GetWardCodeByApplicatonId(applicationId);

            // These are deferred filters. Each per-ward Count below enumerates them again.
            var cooperativesByApplication = cooperatives.Where(x => x.ApplicationId == applicationId);
            var craftVillagesByApplication = craftVillages.Where(x => x.ApplicationId == applicationId);
            var craftVillageIndustryInfosByApplication = craftVillageIndustryInfos.Where(x => x.ApplicationId == applicationId);
            var farmingAreasByApplication = farmingAreas.Where(x => x.ApplicationId == applicationId);
            // A blank or missing ward code means the application covers the whole province, so its
            // records are split by ward.
            if (string.IsNullOrWhiteSpace(applicationWardCode))
            {
                foreach (var ward in wards)
                {
                    listTotalStatistics.AddRange(new List<ETLGeneralEntity>
                    {
                        new ()
                        {
                            Paramater1 = "Tổng số hợp tác xã",
                            Paramater2 = "cooperative-infomation",
                            Values = cooperativesByApplication.Count(x => MatchLocationValue(x.Ward, ward)),
                            Type = "total-statistics",
                            ApplicationId = applicationId,
                            WardCode = ward.WardCode
                        },
                        new ()
                        {
                            Paramater1 = "Tổng số làng nghề",
                            Paramater2 = "craft-village-information",
                            Values = craftVillagesByApplication.Count(x => MatchMetadataLocation(x.MetadataObj, "Ward", ward)),
                            Type = "total-statistics",
                            ApplicationId = applicationId,
                            WardCode = ward.WardCode
                        },
                        new ()
                        {
                            Paramater1 = "Số CS NNNT",
                            Paramater2 = "craft-village-industry-base",
                            Values = craftVillageIndustryInfosByApplication.Count(x => MatchLocationValue(x.Ward, ward)),
                            Type = "total-statistics",
                            ApplicationId = applicationId,
                            WardCode = ward.WardCode
                        },
                        new ()
                        {
                            Paramater1 = "Số lượng vùng trồng",
                            Paramater2 = "farming-area",
                            Values = farmingAreasByApplication.Count(x => MatchMetadataLocation(x.MetadataContentObjs, "Ward", ward)),
                            Type = "total-statistics",
                            ApplicationId = applicationId,
                            WardCode = ward.WardCode
                        }
                    });
                }
            }
            else
            {
                // Records are not checked for location here. Every record of the application is
                // credited to its own ward code.
                listTotalStatistics.AddRange(new List<ETLGeneralEntity>
                {
                    new ()
                    {
                        Paramater1 = "Tổng số hợp tác xã",
                        Paramater2 = "cooperative-infomation",
                        Values = cooperativesByApplication.Count(),
                        Type = "total-statistics",
                        ApplicationId = applicationId,
                        WardCode = applicationWardCode
                    },
                    new ()
                    {
                        Paramater1 = "Tổng số làng nghề",
                        Paramater2 = "craft-village-information",
                        Values = craftVillagesByApplication.Count(),
                        Type = "total-statistics",
                        ApplicationId = applicationId,
                        WardCode = applicationWardCode
                    },
                    new ()
                    {
                        Paramater1 = "Số CS NNNT",
                        Paramater2 = "craft-village-industry-base",
                        Values = craftVillageIndustryInfosByApplication.Count(),
                        Type = "total-statistics",
                        ApplicationId = applicationId,
                        WardCode = applicationWardCode
                    }
                });
            }
        }

        // This row carries no WardCode and counts farms across all applications, not only the ones
        // passed in.
        listTotalStatistics.Add(new ETLGeneralEntity()
        {
            Paramater1 = "Tổng số trang trại",
            Paramater2 = "farm-infomation",
            Values = farms.TotalRecords,
            Type = "total-statistics",
            ApplicationId = _applicationRoot.ApplicationIdRoot
        });

        // The farm row is always added, so the list is never empty at this point and the rows are
        // always saved.
        return listTotalStatistics.Any() ? await _generalRepository.SaveAsync(listTotalStatistics) : null;
    }

    /// <summary>
    /// Builds "enterprise-type-by-districts" rows. For each ward and application pair kept by
    /// ShouldIncludeWard, it adds four counts of records located in that ward. Unlike the totals,
    /// an application with a ward code is still filtered by location, and it gets rows only for the
    /// ward equal to its code. Example: 30 wards, application A without a code and application B
    /// whose code matches one ward give 30×4 + 4 = 124 rows. If B's code matches no ward, B adds no
    /// rows.
    /// </summary>
    public async Task<IEnumerable<ETLGeneralEntity>> SaveEnterpriseTypeAsync(IEnumerable<Guid> applicationIds)
    {
        var cooperatives = await _generalRepository.ListAllRespartnerAsync(
            applicationIds,
            new List<string> { "cooperative-infomation" });

        // Every farm is asked for in one page, so the per-ward counts cover all of them.
        var farms = await _farmService.GetPageAsync(_applicationRoot.ApplicationIdRoot, new FarmQueryModel { PageSize = int.MaxValue });

        var craftVillages = await _generalRepository.ListAllNodeAsync(applicationIds, "craft-village-information");

        var craftVillageIndustryInfos = await _generalRepository.ListAllRespartnerAsync(
            applicationIds,
            new List<string> { "craft-village-industry-base" });

        var wards = await ListAllWardByProvincialCode("20");

        var listEnterpriseType = new List<ETLGeneralEntity>();

        foreach (var ward in wards)
        {
            foreach (var applicationId in applicationIds)
            {
                // The ward code is looked up again for every ward and application pair, so 30
                // wards and 2 applications make 60 lookups.
                var applicationWardCode = await GetWardCodeByApplicatonId(applicationId);
                if (!ShouldIncludeWard(ward, applicationWardCode))
                {
                    continue;
                }
                // After ShouldIncludeWard, a non-blank application ward code equals ward.WardCode.
                // Both branches of each WardCode expression therefore give the same value.
                listEnterpriseType.AddRange(new List<ETLGeneralEntity>
                {
                    new ()
                    {
                        Paramater1 = ward.Name,
                        Paramater2 = "Hợp tác xã",
                        Values = cooperatives.Count(x => x.ApplicationId == applicationId && MatchLocationValue(x.Ward, ward)),
                        Type = "enterprise-type-by-districts",
                        ApplicationId = applicationId,
                        WardCode = string.IsNullOrWhiteSpace(applicationWardCode) ? ward.WardCode : applicationWardCode
                    },
                    new ()
                    {
                        Paramater1 = ward.Name,
                        Paramater2 = "Trang trại",
                        Values = farms.Content.Count(x => MatchFarmLocation(x, applicationId, ward)),
                        Type = "enterprise-type-by-districts",
                        ApplicationId = applicationId,
                        WardCode = string.IsNullOrWhiteSpace(applicationWardCode) ? ward.WardCode : applicationWardCode
                    },
                    new ()
                    {
                        Paramater1 = ward.Name,
                        Paramater2 = "Làng nghề",
                        Values = craftVillages.Count(x => x.ApplicationId == applicationId && MatchMetadataLocation(x.MetadataObj, "Ward", ward)),
                        Type = "enterprise-type-by-districts",
                        ApplicationId = applicationId,
                        WardCode = string.IsNullOrWhiteSpace(applicationWardCode) ? ward.WardCode : applicationWardCode
                    },
                    new ()
                    {
                        Paramater1 = ward.Name,
                        Paramater2 = "Cơ sở ngành nghề nông thôn",
                        Values = craftVillageIndustryInfos.Count(x => x.ApplicationId == applicationId && MatchLocationValue(x.Ward, ward)),
                        Type = "enterprise-type-by-districts",
                        ApplicationId = applicationId,
                        WardCode = string.IsNullOrWhiteSpace(applicationWardCode) ? ward.WardCode : applicationWardCode
                    }
                });
            }
        }

        // Returns null when no wards or no applications produced a pair.
        return listEnterpriseType.Any() ? await _generalRepository.SaveAsync(listEnterpriseType) : null;
    }

    /// <summary>
    /// Keeps the given codes that exist as ward codes in WardV2s. The result has one entry per
    /// matching ward row, so a code is dropped when no ward has it. An empty input gives an empty
    /// list.
    /// </summary>
    public async Task<List<string>> CheckRoleWardCodeAsync(List<string> codes)
    {
        var listCode = await _dataContext.WardV2s.Where(x => codes.Contains(x.WardCode)).ToListAsync();
        return listCode.Select(x => x.WardCode).ToList();
    }

    /// <summary>
    /// Kept as a thin alias that delegates to CheckRoleWardCodeAsync.
    /// </summary>
    [Obsolete("Use CheckRoleWardCodeAsync instead.")]
    public Task<List<string>> CheckRoleCodeDistrictAsync(List<string> codes)
    {
        return CheckRoleWardCodeAsync(codes);
    }

    /// <summary>
    /// Matches ProvinceCode exactly and loads every matching ward into memory.
    /// </summary>
    public virtual async Task<IEnumerable<WardV2>> ListAllWardByProvincialCode(string code)
    {
        return await _dataContext.WardV2s.Where(x => x.ProvinceCode == code).ToListAsync();
    }

    [Obsolete("Use ListAllWardByProvincialCode instead.")]
    public async Task<IEnumerable<District>> ListAllDistrictByProvincialCode(string code)
    {
        return await _dataContext.Districts.Where(x => x.MaTinhThanhPho == code).ToListAsync();
    }

    /// <summary>
    /// Builds "group-enterprise" rows, one per activity-field category and ward. Each counts the
    /// cooperatives and industry bases located in the ward whose FieldOfActivity metadata equals
    /// the category id. The rows carry no ApplicationId and an empty Paramater2. Categories and
    /// enterprises from all the given applications are pooled, so an enterprise counts under a
    /// category whatever application the category came from. Example: 5 categories and 30 wards
    /// give 150 rows.
    /// </summary>
    public async Task<IEnumerable<ETLGeneralEntity>> SaveGroupTypeEnterpriseSync(IEnumerable<Guid> applicationIds)
    {
        var groupEnterprise = await _generalRepository.ListAllCategoriesAsync(
            applicationIds,
            new List<string> { "category-activity-field" });

        var enterprises = await _generalRepository.ListAllRespartnerAsync(
            applicationIds,
            new List<string> { "cooperative-infomation", "craft-village-industry-base" });

        var wards = await ListAllWardByProvincialCode("20");

        var listGroupEnterprise = new List<ETLGeneralEntity>();

        foreach (var category in groupEnterprise)
        {
            foreach (var ward in wards)
            {
                listGroupEnterprise.Add(new ETLGeneralEntity
                {
                    Paramater1 = category.Name,
                    Paramater2 = "",
                    Values = enterprises.Count(x => MatchLocationValue(x.Ward, ward) &&
                        x.MetadataObj?.FirstOrDefault(m => m.FieldName == "FieldOfActivity")?.FieldValues
                        == category.Id.ToString()),
                    Type = "group-enterprise",
                    WardCode = ward.WardCode
                });
            }
        }

        return listGroupEnterprise.Any() ? await _generalRepository.SaveAsync(listGroupEnterprise) : null;
    }


    /// <summary>
    /// Reads the "fieldValues" entry of the application's metadata as its ward code. Gives null
    /// when the application is not found or has no metadata. Callers treat blank or null as
    /// covering the whole province.
    /// </summary>
    public async Task<string> GetWardCodeByApplicatonId(Guid applicationId)
    {
        var app = await _dbContext.Applications.FirstOrDefaultAsync(x => x.Id == applicationId);
        return app?.MetadataObj?["fieldValues"];
    }

    /// <summary>
    /// Kept as an alias that delegates to GetWardCodeByApplicatonId.
    /// </summary>
    [Obsolete("Use GetWardCodeByApplicatonId instead.")]
    public Task<string> GetCodeDistrictByApplicatonId(Guid applicationId)
    {
        return GetWardCodeByApplicatonId(applicationId);
    }

    /// <summary>
    /// Builds "operational-status" rows, two per category and ward: "New" and "Dissolution". An
    /// enterprise counts only when it is located in the ward and its FieldOfActivity equals the
    /// category id. "New" needs an EstablishedDate that parses and falls in the server's current
    /// year, so the same data gives different counts in different years. "Dissolution" compares the
    /// display text of Status, not its stored value.
    /// </summary>
    public async Task<IEnumerable<ETLGeneralEntity>> SaveActiveEnterpriseSync(IEnumerable<Guid> applicationIds)
    {
        var groupEnterprise = await _generalRepository.ListAllCategoriesAsync(
            applicationIds,
            new List<string> { "category-activity-field" });

        var enterprises = await _generalRepository.ListAllRespartnerAsync(
            applicationIds,
            new List<string> { "cooperative-infomation", "craft-village-industry-base" });

        var wards = await ListAllWardByProvincialCode("20");

        var listOperationalStatus = new List<ETLGeneralEntity>();

        foreach (var category in groupEnterprise)
        {
            foreach (var ward in wards)
            {
                // An EstablishedDate that is missing or fails to parse under the current culture
                // is not counted as new.
                var newlyEstablished = enterprises.Count(x =>
                {
                    // Check if the enterprise's FieldOfActivity matches the current category ID.
                    if (MatchLocationValue(x.Ward, ward) &&
                        x.MetadataObj?.FirstOrDefault(m => m.FieldName == "FieldOfActivity")?.FieldValues == category.Id.ToString())
                    {
                        // Try to parse the EstablishedDate and check if the year matches the current year.
                        if (DateTime.TryParse(x.MetadataObj?.FirstOrDefault(m => m.FieldName == "EstablishedDate")?.FieldValues, out var establishedDate))
                        {
                            return establishedDate.Year == DateTime.Now.Year;
                        }
                    }
                    return false;
                });
                var dissolution = enterprises.Count(
            x => {
                // Check if the enterprise's FieldOfActivity matches the current category ID.
                if (MatchLocationValue(x.Ward, ward) &&
                    x.MetadataObj?.FirstOrDefault(m => m.FieldName == "FieldOfActivity")?.FieldValues == category.Id.ToString())
                {
                    // Check if the Status field is "Đã giải thể"
                    return x.MetadataObj?.FirstOrDefault(m => m.FieldName == "Status")?.FieldValueTexts == "Đã giải thể";
            }
            return false;
        });
                // Like the group-enterprise rows, these carry no ApplicationId. RefreshAsync
                // deletes them through Guid.Empty.
                listOperationalStatus.Add(new ETLGeneralEntity
                {
                    Paramater1 = category.Name,
                    Paramater2 = "New",
                    Values = newlyEstablished,
                    Type = "operational-status",
                    WardCode = ward.WardCode

                });
                listOperationalStatus.Add(new ETLGeneralEntity
                {
                    Paramater1 = category.Name,
                    Paramater2 = "Dissolution",
                    Values = dissolution,
                    Type = "operational-status",
                    WardCode = ward.WardCode
                });
            }
        }

        return listOperationalStatus.Any() ? await _generalRepository.SaveAsync(listOperationalStatus) : null;
    }

    /// <summary>
    /// Matches a stored location either by ward code or by the ward's Id string, both with exact
    /// case-sensitive equality. A blank value never matches.
    /// </summary>
    private static bool MatchLocationValue(string value, WardV2 ward)
    {
        return !string.IsNullOrWhiteSpace(value)
            && (value == ward.WardCode
                || value == ward.Id.ToString());
    }

    /// <summary>
    /// Scans every metadata entry with the given field name and returns true on the first one where
    /// either the stored value or its display text equals the ward code or the ward Id string. Null
    /// metadata never matches. Entries are read through dynamic binding, so each one must expose
    /// FieldName, FieldValues and FieldValueTexts at run time.
    /// </summary>
    private static bool MatchMetadataLocation(IEnumerable<dynamic> metadata, string fieldName, WardV2 ward)
    {
        if (metadata is null)
        {
            return false;
        }

        foreach (var item in metadata)
        {
            if (item.FieldName != fieldName)
            {
                continue;
            }

            var value = item.FieldValues?.ToString();
            var valueText = item.FieldValueTexts?.ToString();
            if ((value == ward.WardCode || value == ward.Id.ToString())
                || (valueText == ward.WardCode || valueText == ward.Id.ToString()))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// First requires the farm's ApplicationId, read as a string, to equal the given id. It then
    /// matches by WardId against the ward Id or by WardCode against the ward code. A property the
    /// farm lacks reads as null.
    /// </summary>
    private static bool MatchFarmLocation(object farm, Guid applicationId, WardV2 ward)
    {
        if (GetPropertyStringValue(farm, "ApplicationId") != applicationId.ToString())
        {
            return false;
        }

        var farmWardId = GetPropertyStringValue(farm, "WardId");
        var farmWardCode = GetPropertyStringValue(farm, "WardCode");

        return farmWardId == ward.Id.ToString() || farmWardCode == ward.WardCode;
    }

    /// <summary>
    /// A blank or null application ward code keeps every ward. Otherwise only the ward with that
    /// exact code is kept.
    /// </summary>
    private static bool ShouldIncludeWard(WardV2 ward, string? applicationWardCode)
    {
        return string.IsNullOrWhiteSpace(applicationWardCode)
            || ward.WardCode == applicationWardCode;
    }

    /// <summary>
    /// Looks up a public instance property by name. Returns null when the property does not exist
    /// or its value is null, otherwise the value's ToString result.
    /// </summary>
    private static string GetPropertyStringValue(object source, string propertyName)
    {
        var property = source.GetType().GetProperty(propertyName);
        return property?.GetValue(source)?.ToString();
    }
}
