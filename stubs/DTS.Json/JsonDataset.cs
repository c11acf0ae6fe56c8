// Stand-in for the maker's library lorrevia.com.DTS.Json, which is not available here.
using Newtonsoft.Json;

namespace lorrevia.com.DTS.Json
{
    public enum DatasetTypeCode
    {
        File,
        Folder
    }

    public enum StorageAccessTypeCode
    {
        S3
    }

    /// <summary>A dataset as the relay gives it.</summary>
    public class JsonDataset
    {
        public DatasetTypeCode DatasetType { get; set; }
        public JsonAccessInfo AccessInfo { get; set; }

        public static JsonDataset GetObject(string inJson)
        {
            return JsonConvert.DeserializeObject<JsonDataset>(inJson);
        }
    }

    /// <summary>A dataset's storage access.</summary>
    public class JsonAccessInfo
    {
        public StorageAccessTypeCode StorageAccessType { get; set; }
        /// <summary>Access key and secret joined by a colon.</summary>
        public string StorageCredential { get; set; }
        public bool? S3ServerSideEncoding { get; set; }
        public string S3RegionSystemName { get; set; }
        public string S3BucketName { get; set; }
    }
}
