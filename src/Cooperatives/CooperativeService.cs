using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.ProductTraceability.Business.Constants.ApplicationRoot;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendEntities.Model;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.DbSqlServer;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;
using System.Linq.Expressions;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Cooperatives
{
    /// <summary>
    /// CooperativeService class.
    /// </summary>
    public class CooperativeService : ICooperativeService
    {
        private readonly IGeneralRepository _generalRepository;
        private readonly ApplicationRoot _applicationRoot;
        private readonly DictionarySqlDbContext _dataContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="CooperativeService"/> class.
        /// </summary>
        /// <param name="generalRepository">The general repository.</param>
        /// <param name="applicationRoot">The application root.</param>
        /// <param name="dataContext">The data context.</param>
        public CooperativeService(IGeneralRepository generalRepository, ApplicationRoot applicationRoot, DictionarySqlDbContext dataContext)
        {
            _generalRepository = generalRepository;
            _applicationRoot = applicationRoot;
            _dataContext = dataContext;
        }

        /// <summary>
        /// Gets all async.
        /// </summary>
        /// <param name="applicationIds">The application ids.</param>
        /// <param name="type">The type.</param>
        /// <returns>The type.</returns>
        public virtual async Task<List<object>> GetAllAsync(IEnumerable<Guid> applicationIds, string type)
        {
            var statistics = new List<CooperativeStatisticResponse>();

            // "cooperatives-union" has no partner code of its own. It loads the general
            // cooperative records and narrows them afterwards, while any other type is used as the
            // partner code directly.
            var code = type == "cooperatives-union" ? "cooperative-infomation" : type;
            var cooperativeInfo = await _generalRepository.ListAllRespartnerAsync(applicationIds, new List<string> { code });

            if (type == "cooperatives-union")
            {
                // A union is a cooperative-information record whose EnterpriseType text equals
                // this exact literal. Records with no metadata, or with no such field, are
                // dropped.
                cooperativeInfo = cooperativeInfo.Where(x => x.MetadataObj?.FirstOrDefault(m => m is not null && m.FieldName == "EnterpriseType")?.FieldValueTexts == "Liên hiệp hợp tác xã").ToList();
            }

            // Only wards of province code "20" produce rows. Cooperatives in any other ward are
            // loaded but never counted.
            var wards = await _dataContext.WardV2s.Where(x => x.ProvinceCode == "20").ToListAsync();
            var categories = await _generalRepository.ListAllCategoriesAsync(new Guid[] { _applicationRoot.ApplicationIdRoot }, new List<string> { "category-activity-field" });
            if (type == "cooperative-member")
            {
                foreach (var ward in wards)
                {
                    // A cooperative's Ward field may hold either the ward code or the ward Id as
                    // text, so both forms are accepted here.
                    var wardCooperatives = cooperativeInfo.Where(x => MatchWard(x.Ward, ward));
                    foreach (var category in categories)
                    {
                        // Member totals are summed per ward and activity field. A MemberQuantity
                        // that is missing or not an integer adds nothing instead of failing the
                        // request. A combination with no cooperatives still yields a row with
                        // value 0.
                        int addValue = 0;
                        var dataFiltered = wardCooperatives.Where(x => x?.MetadataObj?.FirstOrDefault(m => m is not null && m.FieldName == "FieldOfActivity")?.FieldValues == category.Id.ToString()).ToList();
                        foreach (var item in dataFiltered)
                        {
                            string metaField = item?.MetadataObj?.FirstOrDefault(m => m is not null && m.FieldName == "MemberQuantity")?.FieldValues;
                            if (int.TryParse(metaField, out int memberQuantity))
                            {
                                addValue += memberQuantity;
                            }
                        }

                        statistics.Add(new CooperativeStatisticResponse
                        {
                            WardCode = ward.WardCode,
                            Label = ward.Name,
                            Value = addValue,
                            Type = category.Name
                        });
                    }
                }

                return BuildGroupedStatistics(statistics);
            }

            // For every type other than "cooperative-member", each cell is the number of
            // cooperatives in that ward and activity field.
            foreach (var ward in wards)
            {
                var wardCooperatives = cooperativeInfo.Where(x => MatchWard(x.Ward, ward));
                foreach (var category in categories)
                {
                    statistics.Add(new CooperativeStatisticResponse
                    {
                        WardCode = ward.WardCode,
                        Label = ward.Name,
                        Value = wardCooperatives.Count(x => x?.MetadataObj?.FirstOrDefault(m => m is not null && m.FieldName == "FieldOfActivity")?.FieldValues == category.Id.ToString()),
                        Type = category.Name
                    });
                }
            }

            return BuildGroupedStatistics(statistics);
        }

        /// <summary>
        /// Converts the to unaccented no spaces.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The string.</returns>
        public static string ConvertToUnaccentedNoSpaces(string input)
        {
            // Null and empty input is returned unchanged, so a null category name becomes a null
            // dictionary key further on.
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Step 1: Normalize to decompose accented characters
            string normalized = input.Normalize(System.Text.NormalizationForm.FormD);
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            // After FormD decomposition the accent marks are separate non-spacing characters, and
            // dropping them removes the accents. A letter that is its own base character survives
            // unchanged, because it does not decompose into a base letter plus a mark.
            foreach (char c in normalized)
            {
                // Keep only non-combining characters
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            // Step 2: Normalize back to FormC and remove spaces
            string result = stringBuilder.ToString().Normalize(System.Text.NormalizationForm.FormC).Replace(" ", "");

            // The culture-sensitive ToLower means the key can depend on the server's current
            // culture.
            return result.ToLower(); // Convert to lowercase
        }

        /// <summary>
        /// Gets the scale async.
        /// </summary>
        /// <param name="applicationIds">The application ids.</param>
        /// <param name="model">The model.</param>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of e t l general response.</returns>
        public virtual async Task<IEnumerable<ETLGenteralResponse>> GetScaleAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor)
        {
            var cooperativeInfo = await GetRespartnerByWards(applicationIds, model, actor);

            var cooperativeScale = new List<ETLGenteralResponse>();

            var resultByScale = await _generalRepository.ListAllCategoriesAsync(new Guid[] { _applicationRoot.ApplicationIdRoot }, new List<string> { "category-cooperative-scale" });
            foreach (var resultItem in resultByScale)
            {

                // A scale band is closed at both ends. A cooperative with 10 members falls into
                // both 1–10 and 10–20 if both bands exist, so band counts can add up to more than
                // the number of cooperatives.
                var membersNumTo = resultItem.MetadataContentObjs?.FirstOrDefault(m => m.FieldName == "MembersNumTo")?.FieldValues;
                var membersNumFrom = resultItem.MetadataContentObjs?.FirstOrDefault(m => m.FieldName == "MembersNumFrom")?.FieldValues;

                var cooperativesInScale = cooperativeInfo.Where(x =>
                {
                    // If either bound of a band is missing or not numeric, that band counts 0.
                    // Cooperatives whose MemberQuantity is not numeric fall into no band.
                    if (double.TryParse(membersNumFrom, out double from) && double.TryParse(membersNumTo, out double to))
                    {
                        var fieldValues = x?.MetadataObj?.FirstOrDefault(m => m.FieldName == "MemberQuantity")?.FieldValues;
                        if (double.TryParse(fieldValues, out double memberQuantity) && memberQuantity >= from && memberQuantity <= to)
                        {
                            return true;
                        }
                    }
                    return false;
                });

                cooperativeScale.Add(new ETLGenteralResponse
                {
                    Label = resultItem.Name,
                    Value = cooperativesInScale.Count(),
                });
            }

            return cooperativeScale;
        }

        /// <summary>
        /// Gets the districts by role async.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of district.</returns>
        [Obsolete("use GetWardByRoleAsync instead ")]
        public virtual async Task<IEnumerable<GALREVAN.Dictionary.Entities.District>> GetDistrictsByRoleAsync(RequestUser actor)
        {
            return await _dataContext.Districts
            .Where(x => actor.ListRoles.Contains(x.MaQuanHuyen))
            .ToListAsync();
        }

        /// <summary>
        /// Gets the ward by role async.
        /// </summary>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of ward v2.</returns>
        public virtual async Task<IEnumerable<GALREVAN.Dictionary.Entities.WardV2>> GetWardByRoleAsync(RequestUser actor)
        {
            // A user with no roles gets no wards here. Further on, an empty ward list leaves a
            // super user unrestricted and gives anyone else no cooperatives.
            if (actor.ListRoles == null || !actor.ListRoles.Any())
            {
                return Enumerable.Empty<GALREVAN.Dictionary.Entities.WardV2>();
            }

            return await _dataContext.WardV2s
                .Where(x => actor.ListRoles.Contains(x.WardCode))
                .ToListAsync();
        }

        /// <summary>
        /// Gets the respartner by districts.
        /// </summary>
        /// <param name="applicationIds">The application ids.</param>
        /// <param name="model">The model.</param>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of respartner entity.</returns>
        [Obsolete("use GetRespartnerByWards instead ")]
        public virtual Task<IEnumerable<ResPartnerEntity>> GetRespartnerByDistricts(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor)
        {
            return GetRespartnerByWards(applicationIds, model, actor);
        }

        /// <summary>
        /// Gets the respartner by wards.
        /// </summary>
        /// <param name="applicationIds">The application ids.</param>
        /// <param name="model">The model.</param>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of respartner entity.</returns>
        public virtual async Task<IEnumerable<ResPartnerEntity>> GetRespartnerByWards(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor)
        {
            var wards = await GetWardByRoleAsync(actor);
            // Both the ward Id and the ward code are collected because a cooperative's Ward may
            // store either form.
            var wardKeys = wards.SelectMany(x => new[] { x.Id.ToString(), x.WardCode }).Distinct().ToList();

            var requestedWards = new List<string>();
            if (model.Wards != null && model.Wards.Any())
            {
                requestedWards.AddRange(model.Wards);
            }

            if (model.Districts != null && model.Districts.Any())
            {
                // Requested district codes are matched against the cooperative's Ward value in the
                // same way as ward codes.
                requestedWards.AddRange(model.Districts);
            }

            var cooperativeInfo = await _generalRepository.ListAllRespartnerAsync(applicationIds, new List<string> { "cooperative-infomation" });

            // The role filter runs first and the request filter second, so a request can only
            // narrow what the roles allow. Only a super user whose roles are no wards is not
            // restricted by role.
            if (wardKeys.Any() || !actor.IsSuperUser)
            {
                // Records with a blank Ward are excluded whenever either filter applies.
                cooperativeInfo = cooperativeInfo.Where(x => !string.IsNullOrWhiteSpace(x.Ward) && wardKeys.Contains(x.Ward));
            }

            if (requestedWards.Any())
            {
                // ToList here stops the repeated Count calls of each caller from re-running the
                // filter chain.
                cooperativeInfo = cooperativeInfo.Where(x => !string.IsNullOrWhiteSpace(x.Ward) && requestedWards.Contains(x.Ward)).ToList();
            }

            return cooperativeInfo;
        }

        /// <summary>
        /// Gets the by model async.
        /// </summary>
        /// <param name="applicationIds">The application ids.</param>
        /// <param name="model">The model.</param>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of e t l general response.</returns>
        public virtual async Task<IEnumerable<ETLGenteralResponse>> GetByModelAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor)
        {
            var cooperativeInfo = await GetRespartnerByWards(applicationIds, model, actor);

            return (await _generalRepository.ListAllCategoriesAsync(new Guid[] { _applicationRoot.ApplicationIdRoot }, new List<string> { "category-cooperative-model" })).Select(category => new ETLGenteralResponse
            {
                Label = category.Name,
                Value = cooperativeInfo.Count(x => x.MetadataObj != null && x.MetadataObj.FirstOrDefault(m => m != null && m.FieldName == "Model")?.FieldValues == category.Id.ToString())
            });
        }

        /// <summary>
        /// Gets the by field of activity async.
        /// </summary>
        /// <param name="applicationIds">The application ids.</param>
        /// <param name="model">The model.</param>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of e t l general response.</returns>
        public virtual async Task<IEnumerable<ETLGenteralResponse>> GetByFieldOfActivityAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor)
        {
            var cooperativeInfo = await GetRespartnerByWards(applicationIds, model, actor);

            return (await _generalRepository.ListAllCategoriesAsync(new Guid[] { _applicationRoot.ApplicationIdRoot }, new List<string> { "category-activity-field" }))
            .Select(category => new ETLGenteralResponse
            {
                Label = category.Name,
                Value = cooperativeInfo.Count(x => x.MetadataObj != null && x.MetadataObj.FirstOrDefault(m => m != null && m.FieldName == "FieldOfActivity")?.FieldValues == category.Id.ToString())
            });
        }

        /// <summary>
        /// Gets the by rating async.
        /// </summary>
        /// <param name="applicationIds">The application ids.</param>
        /// <param name="model">The model.</param>
        /// <param name="actor">The actor.</param>
        /// <returns>A task containing the i enumerable of e t l general response.</returns>
        public virtual async Task<IEnumerable<ETLGenteralResponse>> GetByRatingAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor)
        {
            // Rating results are not limited by the user's wards or by the model. Only reports
            // whose ReportYear equals the current server year are counted.
            var cooperativeRatingResult = await _generalRepository.ListAllNodeAsync(applicationIds, "rating-result-report");

            return (await _generalRepository.ListAllCategoriesAsync(new Guid[] { _applicationRoot.ApplicationIdRoot }, new List<string> { "category-classification" }))
            .Select(category => new ETLGenteralResponse
            {
                Label = category.Name,
                Value = cooperativeRatingResult.Count(x =>
                x.MetadataObj?.FirstOrDefault(m => m.FieldName == "AssessmentResult")?.FieldValues == category.Id.ToString() &&
                x.MetadataObj?.FirstOrDefault(m => m.FieldName == "ReportYear")?.FieldValues == DateTime.Now.Year.ToString())
            });
        }

        /// <summary>
        /// Match ward.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ward">The ward.</param>
        /// <returns>The bool.</returns>
        private static bool MatchWard(string? value, WardV2 ward)
        {
            // A blank value never matches, even a ward with an empty code.
            return !string.IsNullOrWhiteSpace(value)
                && (value == ward.WardCode || value == ward.Id.ToString());
        }

        /// <summary>
        /// Builds the grouped statistics.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        /// <returns>A list of object.</returns>
        private static List<object> BuildGroupedStatistics(IEnumerable<CooperativeStatisticResponse> statistics)
        {
            return statistics
                .GroupBy(item => item.WardCode)
                .Select(group =>
                {
                    // Each ward becomes one dynamic row holding WardCode and Label, plus one
                    // property per activity-field name. The property key is the category name made
                    // lowercase, with its accents and spaces removed. Two categories whose names
                    // reduce to the same key overwrite each other, and the later one wins.
                    dynamic row = new ExpandoObject();
                    row.WardCode = group.Key;
                    row.Label = group.FirstOrDefault()?.Label;

                    // Rows are grouped by WardCode alone, so two wards sharing a code fold into
                    // one row. In that case Label is taken from the first entry only.
                    foreach (var item in group)
                    {
                        ((IDictionary<string, object?>)row)[ConvertToUnaccentedNoSpaces(item.Type)] = item.Value;
                    }

                    return (object)row;
                })
                .ToList();
        }
    }
}
