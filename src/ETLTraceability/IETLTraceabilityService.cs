/*
 * Declares the traceability ETL service: a filtered read for the requesting user, and builders for
 * totals, monthly diary entries, product templates and monthly QR codes across a set of
 * applications, each returning traceability entities.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLTraceability;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLTraceability
{
    public interface IETLTraceabilityService
    {
        /// <summary>
        /// The only member that takes the actor, so the read can depend on the user.
        /// </summary>
        Task<IEnumerable<TraceabilityResponse>> GetAllAync(ETLTraceabilityQueryModel model, RequestUser actor);
        Task<IEnumerable<ETLTraceabilityEntity>> SaveTotalstatisticsAsync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLTraceabilityEntity>> SaveDiaryMonthAsync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLTraceabilityEntity>> SaveProductTmplAsync(IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLTraceabilityEntity>> SaveQRMonthAsync(IEnumerable<Guid> applicationIds);
        /// <summary>
        /// Takes the same application set as the builders and returns the same entity type.
        /// </summary>
        Task<IEnumerable<ETLTraceabilityEntity>> RefreshAsync(IEnumerable<Guid> applicationIds);
    }
}
