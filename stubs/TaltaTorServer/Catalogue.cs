// Replacement for the catalogue API / sign-in service: the catalogue data file's model and lookups.
using Newtonsoft.Json;
using TaltaTor.Service.AppApi.Dto;

namespace TaltaTorServer
{
    /// <summary>The catalogue as read from data/catalogue.json.</summary>
    public class Catalogue
    {
        /// <summary>Featured manufacturers; Icon and Url may be paths on this server.</summary>
        public List<FavouritePrivateCloudModel> Manufacturers { get; set; } = new List<FavouritePrivateCloudModel>();

        /// <summary>The products.</summary>
        public List<Product> Products { get; set; } = new List<Product>();

        /// <summary>Reads the catalogue file.</summary>
        public static Catalogue Load(string path)
        {
            return JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(path));
        }

        /// <summary>The product whose URL matches, with or without scheme, "www." or a trailing slash; else null.</summary>
        public Product FindByUrl(string url)
        {
            string key = NormalizeUrl(url);
            return key.Length == 0 ? null : Products.FirstOrDefault(p => NormalizeUrl(p.Url) == key);
        }

        /// <summary>The product with this guid (any Guid format); else null.</summary>
        public Product FindByGuid(string guid)
        {
            return Guid.TryParse(guid?.Trim(), out Guid g) ? Products.FirstOrDefault(p => p.Guid == g) : null;
        }

        private static string NormalizeUrl(string url)
        {
            string s = (url ?? string.Empty).Trim().ToLowerInvariant();
            int scheme = s.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                s = s.Substring(scheme + 3);
            }
            if (s.StartsWith("www.", StringComparison.Ordinal))
            {
                s = s.Substring(4);
            }
            return s.TrimEnd('/');
        }
    }

    /// <summary>A catalogue product.</summary>
    public class Product
    {
        /// <summary>The product guid.</summary>
        public Guid Guid { get; set; }

        /// <summary>The catalogue's internal number.</summary>
        public int InternalId { get; set; }

        /// <summary>Display name.</summary>
        public string Name { get; set; }

        /// <summary>Product URL on taltator.com.</summary>
        public string Url { get; set; }

        /// <summary>Change kind sent as ModifyType.</summary>
        public string ModifyType { get; set; }

        /// <summary>Downloadable files under /files/ (informative).</summary>
        public List<string> Files { get; set; } = new List<string>();

        /// <summary>BIM parameters in the wire format.</summary>
        public List<BIMParameter> Parameters { get; set; } = new List<BIMParameter>();

        /// <summary>Property clouds by cloud id.</summary>
        public Dictionary<int, BOPCInfoResponse> Clouds { get; set; } = new Dictionary<int, BOPCInfoResponse>();
    }
}

namespace TaltaTor.BrowseContent
{
    /// <summary>
    /// Server-side stand-in for the add-in's VersionInfo, which the linked DTO constructors read;
    /// the values a request carries replace these.
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>Add-in version.</summary>
        public static string AddOnVersion { get; set; } = string.Empty;

        /// <summary>CAD id.</summary>
        public static string CadId { get; set; } = string.Empty;

        /// <summary>CAD version.</summary>
        public static string CadVersion { get; set; } = string.Empty;
    }
}
