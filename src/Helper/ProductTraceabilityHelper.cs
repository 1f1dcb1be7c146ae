/*
 * Builds a dictionary keyed by each category's Code, with every value starting at a boxed 0;
 * Dictionary.Add throws on a duplicate or null Code.
 */
using GALREVAN.BaseService.Entities;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Helper
{
    public static class ProductTraceabilityHelper
    {
        public static Dictionary<string, Object> DefaultDictionary(this IEnumerable<BaseCategoryEntity> categoryEntities)
        {
            var dic = new Dictionary<string, Object>();
            foreach (var item in categoryEntities)
            {
                dic.Add(item.Code, 0);
            }
            return dic;
        }

    }
}
