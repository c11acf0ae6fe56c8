/*
 * Holds the settings for reaching a storage location, mainly an S3 bucket, region, credentials and
 * encryption options. ServerSideEncoding is true only when the access type is S3 and
 * S3ServerSideEncoding is set. The parameterless constructor yields empty strings and false flags.
 * The other constructor copies the type, region and bucket from a JsonAccessInfo and splits its
 * credential into access key and secret through AWSCredential.
 */
using lorrevia.com.AWS.Common;
using lorrevia.com.DTS.Json;

namespace lorrevia.com.DTS.Common
{
    /// <summary>
    /// アクセス情報
    /// </summary>
    public class StorageAccessInfo
    {
        /// <summary>
        /// ストレージアクセスタイプ
        /// </summary>
        public StorageAccessTypeCode StorageAccessType { get; set; }

        /// <summary>
        /// サーバーサイド暗号化
        /// </summary>
        public bool ServerSideEncoding { get { return this.StorageAccessType == StorageAccessTypeCode.S3 && this.S3ServerSideEncoding; } }

        /// <summary>
        /// S3サーバーサイド暗号化
        /// </summary>
        public bool S3ServerSideEncoding { get; set; }

        /// <summary>
        /// S3アクセスキー
        /// </summary>
        public string S3AccessKey { get; set; }

        /// <summary>
        /// S3シークレットアクセスキー
        /// </summary>
        public string S3SecretAccessKey { get; set; }

        /// <summary>
        /// S3リージョン
        /// </summary>
        public string S3RegionSystemName { get; set; }

        /// <summary>
        /// S3バケット名
        /// </summary>
        public string S3BucketName { get; set; }

        /// <summary>
        /// S3加速
        /// </summary>
        public bool S3TransferAcceleration { get; set; }

        /// <summary>
        /// 当クラスの新規インスタンスを初期化します。
        /// 設定情報があるか存在チェックを行う用の初期化
        /// </summary>
        public StorageAccessInfo()
        {
            // StorageAccessType is not assigned here, so it keeps the enum's default value.
            this.S3ServerSideEncoding = false;
            this.S3AccessKey = string.Empty;
            this.S3SecretAccessKey = string.Empty;
            this.S3RegionSystemName = string.Empty;
            this.S3BucketName = string.Empty;
            this.S3TransferAcceleration = false;
        }

        /// <summary>
        /// 当クラスの新規インスタンスを初期化します。
        /// 基本的には JsonAccessInfoでこのクラスを取得するが、S3だけ個別にクレデンシャルを
        /// 指定しないといけないので、JsonAccessInfoからS3以外の情報だけコピーするときに利用する。
        /// 引数はクラスで、アクセス情報であるとして処理する
        /// </summary>
        /// <param name="inJsonAccessInfo">JSONに記載されている、AccessInfoクラスの情報。</param>
        public StorageAccessInfo(JsonAccessInfo inJsonAccessInfo)
        {
            this.StorageAccessType = inJsonAccessInfo.StorageAccessType;
            // The stored credential is handed to AWSCredential, whose AccessKey and
            // SecretAccessKey fill the two S3 key properties.
            var cred = new AWSCredential(inJsonAccessInfo.StorageCredential);
            this.S3ServerSideEncoding = inJsonAccessInfo.S3ServerSideEncoding.Value;
            this.S3AccessKey = cred.AccessKey;
            this.S3SecretAccessKey = cred.SecretAccessKey;
            this.S3RegionSystemName = inJsonAccessInfo.S3RegionSystemName;
            this.S3BucketName = inJsonAccessInfo.S3BucketName;
            // Transfer acceleration is set to false here whatever the JSON holds.
            this.S3TransferAcceleration = false;
        }
    }
}
