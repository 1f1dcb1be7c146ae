/*
 * Reads, deletes and adds ETL traceability rows through the injected database context. GetAllAync
 * filters rows by type and optionally by year, ward codes and application ids. It turns each row
 * into a label, type and value through MappiangETLTraceability and sums the values that share a
 * label and type. DeleteByTypeAsync removes matching rows and maps them the same way. SaveAsync
 * adds a batch of rows and commits them in one save.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLTraceability;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLTraceability
{
    public class ETLTraceabilityRepository : IETLTraceabilityRepository
    {
        private readonly TraceabilityExtendDbConext _dbContext;
        public ETLTraceabilityRepository(TraceabilityExtendDbConext dbContext)
        {
            _dbContext = dbContext;
        }

        public virtual async Task<IEnumerable<TraceabilityResponse>> GetAllAync(ETLTraceabilityQueryModel model)
        {
            var responses = new List<TraceabilityResponse>();
            // Only this type filter is translated to SQL. Because data is typed as IEnumerable,
            // each later Where runs in memory over the rows this query returns.
            IEnumerable<ETLTraceabilityEntity> data = _dbContext.ETLTraceability.Where(x => x.Type == model.Type);
            if (!string.IsNullOrEmpty(model.Year))
            {
                // Year is matched against Paramater2, which is the same column the mapping copies
                // into Type, so a year filter leaves a single Type value across the response.
                data = data.Where(x => x.Paramater2 == model.Year);
            }
            
            // A null or empty list means no ward filter, and the application id check below
            // follows the same rule.
            if(model.WardCodes != null&&model.WardCodes.Any())
            {
                data = data.Where(x => model.WardCodes.Contains(x.WardCode));
            }

            if (model.ApplicationIds != null && model.ApplicationIds.Any())
            {
                data = data.Where(x => model.ApplicationIds.Contains(x.ApplicationId));
            }

            var dataResponse = MappiangETLTraceability(data);
            // The mapper returns null when no rows match, so an empty match yields an empty list
            // here rather than null.
            if (dataResponse != null && dataResponse.Any())
            {
                // Rows with the same Label and Type collapse into one response: for example,
                // Values 3 and 5 under one pair give a single entry with Value 8.
                foreach (var group in dataResponse.GroupBy(item => new { item.Label, item.Type}))
                {
                    responses.Add(new TraceabilityResponse() { 
                        Label = group.Key?.Label,
                        Type = group.Key?.Type,
                        Value = group.Sum(item => item.Value) // Sum up the Values
                    });
                }
            }
            // Query the database and return the data in the IEnumerable
            return responses;
        }

        /// <summary>
        /// Removes every row of the listed applications whose type is in the list and returns the
        /// removed rows mapped, or null when none matched.
        /// </summary>
        public virtual async Task<IEnumerable<TraceabilityResponse>> DeleteByTypeAsync(IEnumerable<string> types, IEnumerable<Guid> applicationIds)
        {
            var data = _dbContext.ETLTraceability.Where(x => types.Contains(x.Type) && applicationIds.Contains(x.ApplicationId)).ToList();
            if (data.Any())
            {
                _dbContext.ETLTraceability.RemoveRange(data);
                _dbContext.SaveChanges();
            }

            return MappiangETLTraceability(data);
        }

        /// <summary>
        /// Copies Paramater1 to Label, Values to Value and Paramater2 to Type. It returns null
        /// rather than an empty list for null or empty input.
        /// </summary>
        public static IEnumerable<TraceabilityResponse> MappiangETLTraceability(IEnumerable<ETLTraceabilityEntity> traceabilityEntities)
        {
            if(traceabilityEntities != null && traceabilityEntities.Any()){
                var result = new List<TraceabilityResponse>();
                foreach (var item in traceabilityEntities)
                {
                    result.Add(new TraceabilityResponse()
                    {
                        Label = item.Paramater1,
                        Value = item.Values,
                        Type = item?.Paramater2
                    });
                }

                return result;
            }
             return null;
        }

        public virtual async Task<IEnumerable<ETLTraceabilityEntity>> SaveAsync(IEnumerable<ETLTraceabilityEntity> diaryTraceabilitys)
        {
            var updates = new List<ETLTraceabilityEntity>();
            foreach (var item in diaryTraceabilitys)
            {
                _dbContext.ETLTraceability.Add(item);
                updates.Add(item);
            }

            // All added rows are committed in a single save. A result of zero, as with an empty
            // input, throws.
            if (await _dbContext.SaveChangesAsync() <= 0)
            {
                throw new Exception("Diary updated failed.");
            }
            // The returned list holds the same instances that were passed in and are now tracked
            // by the context.
            return updates;
        }
    }
}
