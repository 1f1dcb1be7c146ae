// Stand-in for the maker's framework packages (GALREVAN.Framework.*): the request user, Guid and name
// helpers, the base entity and metadata field that this library calls. Own code, called members only.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GALREVAN.Framework.Business
{
    /// <summary>
    /// The user a request runs for, as the host hands it in.
    /// </summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public Guid ApplicationId { get; set; }
        public bool IsSuperUser { get; set; }
        public List<string> ListRoles { get; set; } = new List<string>();
        public List<string> ListApps { get; set; } = new List<string>();
    }
}

namespace GALREVAN.Framework.Common
{
    /// <summary>
    /// Guid helpers.
    /// </summary>
    public static class GuidUtils
    {
        /// <summary>
        /// Makes a Guid from the MD5 hash of the text, so the same text always gives the same Guid.
        /// </summary>
        public static Guid GenerateGuidFromString(string input)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(input ?? "")));
        }
    }
}

namespace GALREVAN.Framework.Common.Extensions
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Lower-case, accent-free name whose words are joined by dashes: "Đang hoạt động" gives
        /// "dang-hoat-dong".
        /// </summary>
        public static string ToUniqueName(this string input)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            foreach (var c in (input ?? "").Replace('đ', 'd').Replace('Đ', 'D').Normalize(NormalizationForm.FormD))
            {
                if (char.IsLetterOrDigit(c))
                {
                    word.Append(char.ToLowerInvariant(c));
                }
                else if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && word.Length > 0)
                {
                    words.Add(word.ToString());
                    word.Clear();
                }
            }
            if (word.Length > 0)
            {
                words.Add(word.ToString());
            }
            return string.Join("-", words);
        }
    }
}

namespace GALREVAN.Framework.Entities
{
    /// <summary>
    /// Audit fields and owning application shared by stored rows.
    /// </summary>
    public abstract class BaseEntity
    {
        public Guid ApplicationId { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// One metadata field: its name, stored value and display text.
    /// </summary>
    public class MetaField
    {
        public MetaField()
        {
        }

        public MetaField(string fieldName, string fieldValues)
        {
            FieldName = fieldName;
            FieldValues = fieldValues;
        }

        public string FieldName { get; set; }
        public string FieldValues { get; set; }
        public string FieldValueTexts { get; set; }
    }
}
