/*
 * Declares data access for the general ETL statistics: readers that pull source data
 * (applications, QR codes, product templates, productions, categories, partners, nodes) across a
 * set of applications, writers that save and delete aggregated rows, and role checks on area
 * codes.
 */
using GALREVAN.ApplicationMng.Entities;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.PIM.Entities;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using GALREVAN.QRService.Entities;
using GALREVAN.SProduction.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral
{
    public interface IGeneralRepository
    {
        /// <summary>
        /// Reads the stored aggregated rows matching the query model, unlike the source readers
        /// below, which read raw data.
        /// </summary>
        Task<IEnumerable<ETLGenteralResponse>> GetAllAync(ETLGeneralQueryModel model);
        Task<IEnumerable<SystemApplication>> ListAllApplicationAsync(Guid applicationId);
        Task<IEnumerable<QREntity>> ListAllQRAsync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ProductTemplate>> ListAllProductTemplateAsync(IEnumerable<Guid> applicationIds, string type);
        Task<IEnumerable<Production>> ListAllSProductionAsync(IEnumerable<Guid> applicationIds);
        /// <summary>
        /// This reader and the partner reader take a list of type strings, while the template and
        /// node readers filter by a single type.
        /// </summary>
        Task<IEnumerable<BaseCategoryEntity>> ListAllCategoriesAsync(IEnumerable<Guid> applicationIds, List<string> types);
        Task<IEnumerable<ResPartnerEntity>> ListAllRespartnerAsync(IEnumerable<Guid> applicationIds, List<string> types);
        Task<IEnumerable<NodeEntity>> ListAllNodeAsync(IEnumerable<Guid> applicationIds, string type);
        Task<IEnumerable<ETLGeneralEntity>> SaveAsync(IEnumerable<ETLGeneralEntity> generals);
        /// <summary>
        /// Takes a list of area codes and returns a list of strings; this ward-based check replaces
        /// the district check below.
        /// </summary>
        Task<List<string>> CheckRoleWardCodeAsync(List<string> codes);
        /// <summary>
        /// Removes the stored rows of the given types and applications, used before rewriting them
        /// so old figures do not sum with new.
        /// </summary>
        Task<IEnumerable<ETLGenteralResponse>> DeleteByTypeAsync(IEnumerable<string> type, IEnumerable<Guid> applicationIds);
        /// <summary>
        /// Marked obsolete, so any use raises a warning that points to the ward check above.
        /// </summary>
        [Obsolete("Use CheckRoleWardCodeAsync instead.")]
        Task<List<string>> CheckRoleCodeDistrictAsync(List<string> codes);
    }
}
