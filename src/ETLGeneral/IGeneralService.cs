/*
 * Declares the general ETL service: one read by type for the requesting user, and builders that
 * each compute one statistic kind (totals, enterprise type, enterprise group, activity status) for
 * a set of applications, plus a refresh over the same set.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral
{
    public interface IGeneralService
    {
        /// <summary>
        /// The only member that takes the actor, so the read can depend on the user.
        /// </summary>
        Task<IEnumerable<ETLGenteralResponse>> GetAllAync(string type, RequestUser actor);
        Task<IEnumerable<ETLGeneralEntity>> SaveTotalstatisticsAsync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLGeneralEntity>> SaveEnterpriseTypeAsync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLGeneralEntity>> SaveGroupTypeEnterpriseSync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLGeneralEntity>> SaveActiveEnterpriseSync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLGeneralEntity>> RefreshAsync(IEnumerable<Guid> applicationIds);
    }
}
