/*
 * Splits the application's farms into those named in a classification report and those not named
 * in any. It loads the application's nodes listed for field-classification-report and keeps only
 * those whose Name equals the year, if one is given. It matches each node's Farm metadata value to
 * farm names, and every farm left unmatched goes to the second list.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Musurana.DB;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendEntities.Model;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public class FarmStatisticsService : IFarmStatisticsService
    {
        private readonly MussuranaPostgresDbContext _dbContext;
        private readonly IGeneralRepository _generalRepository;

        public FarmStatisticsService(
            MussuranaPostgresDbContext dbContext,
            IGeneralRepository generalRepository
        )
        {
            _dbContext = dbContext;
            _generalRepository = generalRepository;
        }

        public virtual async Task<FarmStatisticsResponse> GetFarmAsync(
            Guid applicationId,
            string year
        )
        {
            FarmStatisticsResponse result = new FarmStatisticsResponse();

            List<FarmEconomic> enteredDeclaration = new List<FarmEconomic>();
            List<FarmEconomic> enteredNotYetDeclaration = new List<FarmEconomic>();
            IEnumerable<NodeEntity> classifications =
                await _generalRepository.ListAllNodeAsync(
                    new Guid[] { applicationId },
                    "field-classification-report"
                );

            // An empty or null year keeps every node.
            if (!string.IsNullOrEmpty(year))
                classifications = classifications.Where(x => x.Name == year);

            // All of the application's farms are loaded once and then scanned in memory for every
            // node.
            List<Mussurana.Entities.Farm> farms = await _dbContext.Farms
                .Where(x => x.ApplicationId == applicationId)
                .ToListAsync();
            foreach (NodeEntity node in classifications)
            {
                // A node without a Farm entry yields null here, which only farms with a null Name
                // would match.
                string? farmName = node.MetadataObj
                    .FirstOrDefault(m => m.FieldName == "Farm")
                    ?.FieldValues;
                foreach (Mussurana.Entities.Farm farm in farms)
                {
                    // Matching is by name, so every farm sharing the name is listed, and a farm
                    // named by two reports appears twice, each time with that report's ReportDate.
                    if (farm.Name == farmName)
                    {
                        enteredDeclaration.Add(
                            new FarmEconomic()
                            {
                                Name = farm.Name,
                                OwnerName = farm.OwnerName,
                                Date = node.MetadataObj
                                    .FirstOrDefault(m => m.FieldName == "ReportDate")
                                    ?.FieldValues
                            }
                        );
                    }
                }
            }
            foreach (Mussurana.Entities.Farm farm in farms)
            {
                // Because this check also matches by name, a farm counts as declared whenever any
                // farm with the same name was declared.
                if (!enteredDeclaration.Select(x => x.Name).Contains(farm.Name))
                {
                    enteredNotYetDeclaration.Add(
                        new FarmEconomic() { Name = farm.Name, OwnerName = farm.OwnerName, }
                    );
                }
            }
            result.EnteredDeclaration = enteredDeclaration;
            result.EnteredNotYetDeclaration = enteredNotYetDeclaration;

            return result;
        }
    }
}
