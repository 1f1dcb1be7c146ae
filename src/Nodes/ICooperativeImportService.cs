/*
 * Declares Excel handling of cooperatives for one application: an import that takes a file model
 * and returns node responses, and a template download returned as an in-memory stream.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendBusiness.Nodes.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Nodes
{
    public interface ICooperativeImportService
    {
        Task<List<FileManagementService.Models.NodeFullResponseModel>> ImportExcel(Guid applicationId, CooperativeServiceImportModel model, RequestUser actor);
        Task<System.IO.MemoryStream> DownloadTemplateExcel(Guid applicationId, RequestUser actor);
    }
}
