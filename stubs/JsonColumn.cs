// Helper of the stand-ins (no outside counterpart): stores a list or dictionary property as a JSON text
// column, as the maker's services store their metadata.
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace StandIns
{
    /// <summary>
    /// Maps a property to a JSON text column.
    /// </summary>
    public static class JsonColumn
    {
        public static PropertyBuilder<T> AsJson<T>(this PropertyBuilder<T> property)
        {
            return property.HasConversion(
                value => JsonSerializer.Serialize(value, (JsonSerializerOptions)null),
                text => JsonSerializer.Deserialize<T>(text, (JsonSerializerOptions)null));
        }
    }
}
