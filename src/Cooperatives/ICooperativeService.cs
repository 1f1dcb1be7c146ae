/*
 * Declares the cooperative statistics operations: a raw listing chosen by a type string, four
 * breakdowns (scale, model, field of activity, rating) that share one query model and the
 * requesting user, and lookups of the areas an actor's role covers. Each breakdown takes a set of
 * application ids, so one call can span several applications.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendEntities.Model;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Cooperatives
{
    public interface ICooperativeService
    {
        /// <summary>
        /// Returns untyped objects, so callers must know which shape the type string selects.
        /// </summary>
        Task<List<Object>> GetAllAsync(IEnumerable<Guid> applicationIds, string type);
        Task<IEnumerable<ETLGenteralResponse>> GetScaleAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor);
        Task<IEnumerable<ETLGenteralResponse>> GetByModelAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor);
        Task<IEnumerable<ETLGenteralResponse>> GetByFieldOfActivityAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor);
        Task<IEnumerable<ETLGenteralResponse>> GetByRatingAsync(IEnumerable<Guid> applicationIds, CooperativeStatisticQueryModel model, RequestUser actor);
        /// <summary>
        /// Marked obsolete, so any use raises a warning that points to the ward lookup below.
        /// </summary>
        [Obsolete("use GetWardByRoleAsync instead ")]
        Task<IEnumerable<District>> GetDistrictsByRoleAsync(RequestUser actor);
        Task<IEnumerable<WardV2>> GetWardByRoleAsync(RequestUser actor);
    }
}
