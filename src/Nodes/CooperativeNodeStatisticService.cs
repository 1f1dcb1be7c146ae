/*
 * Builds a satisfaction report for one cooperative from nodes of type member-satisfaction. A node
 * is kept when its Cooperative metadata matches the requested id, and each kept node yields its
 * MemberName and TotalScore.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendEntities.Model;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Nodes
{
    public class CooperativeNodeStatisticService : ICooperativeNodeStatisticService
    {
        private readonly IGeneralRepository _generalRepository;

        public CooperativeNodeStatisticService(IGeneralRepository generalRepository)
        {
            _generalRepository = generalRepository;
        }

        public virtual async Task<IEnumerable<SatisfactionLevelReportResponseModel>> GetSatisfactionLevelReportAsync(IEnumerable<Guid> applicationIds, SatisfactionLevelReportRequestModel model)
        {
            var result = new List<SatisfactionLevelReportResponseModel>();
            var nodes = await _generalRepository.ListAllNodeAsync(applicationIds, "member-satisfaction");
            if(nodes == null || !nodes.Any())
            {
                return result;
            }
            // Matching is an exact string comparison against CooperativeId.ToString(), so the
            // stored value must use that same text form.
            nodes = nodes.Where(x => GetValueOfMetadata("Cooperative", x) == model.CooperativeId.ToString()).ToList();
            foreach (var node in nodes)
            {
                var memberName = GetValueOfMetadata("MemberName", node);
                // A missing or non-numeric TotalScore leaves totalScore at 0 instead of failing.
                int.TryParse(GetValueOfMetadata("TotalScore", node), out var totalScore);
                // Nodes without a MemberName are left out of the report.
                if(!string.IsNullOrEmpty(memberName))
                {
                    result.Add(new SatisfactionLevelReportResponseModel
                    {
                        MemberName = memberName,
                        Score = totalScore
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ToString of the first field with that name. It returns null when the node,
        /// its metadata or the field is absent.
        /// </summary>
        private string? GetValueOfMetadata(string fieldName, NodeEntity node)
        {
            if(node == null)
            {
                return null;
            }
            var metaDatas = node.MetadataObj;
            if(metaDatas == null)
            {
                return null;
            }
            var metaField = metaDatas.FirstOrDefault(metaField => metaField?.FieldName == fieldName);
            return metaField?.FieldValues?.ToString();
        }
    }
}
