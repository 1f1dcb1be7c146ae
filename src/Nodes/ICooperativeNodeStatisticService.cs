/*
 * Declares one satisfaction-level report across a set of applications, shaped by a request model
 * and returning a collection of report response models.
 */
using GALREVAN.ProductTraceability.ExtendEntities.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Nodes
{
    public interface ICooperativeNodeStatisticService
    {
        Task<IEnumerable<SatisfactionLevelReportResponseModel>> GetSatisfactionLevelReportAsync(IEnumerable<Guid> applicationIds, SatisfactionLevelReportRequestModel model);
    }
}
