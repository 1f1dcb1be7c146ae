using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLTraceability;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLTraceability
{
    /// <summary>
    /// Storage for traceability statistic rows, keyed by the type strings in
    /// ETLTraceabilityConstants.
    /// </summary>
    public interface IETLTraceabilityRepository
    {
        Task<IEnumerable<TraceabilityResponse>> GetAllAync(ETLTraceabilityQueryModel model);
        /// <summary>
        /// Removes stored rows of the given types and applications so a rebuild replaces rather
        /// than adds to them.
        /// </summary>
        Task<IEnumerable<TraceabilityResponse>> DeleteByTypeAsync(IEnumerable<string> types, IEnumerable<Guid> applicationIds);
        Task<IEnumerable<ETLTraceabilityEntity>> SaveAsync(IEnumerable<ETLTraceabilityEntity> diaryTraceabilitys);
    }
}
