/*
 * Uploads local files to an S3-compatible object store through one shared client and returns a URL
 * for each stored object. GetInstance creates the client on first use from built-in defaults,
 * replacing the endpoint and keys with App settings entries where present. UploadFileAsync reuses
 * that client for every put and turns S3 errors into plain exceptions.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using InspireClientPlugin.InspireAPI.Config;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;

namespace InspireClientPlugin.AWS
{
    class BucketUploader
    {
        private IAmazonS3 s3Client;

        private static BucketUploader _instance;

        //AWS S3 Settings
        private readonly string s3_endpoint = "https://objectstore.example";
        /// <summary>
        /// Used only as the first segment of the object key, not as the bucket name, and no App
        /// settings entry replaces it.
        /// </summary>
        private readonly string s3_bucket = "drones";
        private readonly string s3_access_key = "<S3_ACCESS_KEY>";
        private readonly string s3_secret_key = "<S3_SECRET_KEY>";

        private BucketUploader()
        {
            // Each override applies only when its key exists, so a missing entry keeps the field's
            // initializer value.
            if (ConfigurationManager.AppSettings.AllKeys.Contains("S3_ENDPOINT")) {
                s3_endpoint = ConfigurationManager.AppSettings["S3_ENDPOINT"];
            }

            if (ConfigurationManager.AppSettings.AllKeys.Contains("S3_ACCESS_KEY")) {
                s3_access_key = ConfigurationManager.AppSettings["S3_ACCESS_KEY"];
            }

            if (ConfigurationManager.AppSettings.AllKeys.Contains("S3_SECRET_KEY")) {
                s3_secret_key = ConfigurationManager.AppSettings["S3_SECRET_KEY"];
            }

            AmazonS3Config cfg_s3 = new AmazonS3Config();
            cfg_s3.ServiceURL = s3_endpoint;

            s3Client = new AmazonS3Client(s3_access_key, s3_secret_key, cfg_s3);
        }

        public static BucketUploader GetInstance()
        {
            if(_instance == null)
            {
                _instance = new BucketUploader();
            }
            return _instance;
        }

        public async Task<string> UploadFileAsync(string localFileName, string remoteFileName)
        {
            try
            {
                // The key nests the file under the prefix and the UAV id, so remoteFileName
                // "a.bmp" becomes "drones/{id}/a.bmp" in bucket "storage". ContentType is always
                // image/bmp, whatever the file holds.
                PutObjectRequest putRequest = new PutObjectRequest
                {
                    BucketName = "storage",
                    Key = s3_bucket+"/"+InspireHubConfig.GetUavId_S3()+"/"+remoteFileName,
                    FilePath = localFileName,
                    ContentType = "image/bmp"
                };

                await s3Client.PutObjectAsync(putRequest);

                // The URL is built from a fixed host plus the key, not taken from the put
                // response.
                return "https://storage.objectstore.example/" + putRequest.Key;
            }
            catch (AmazonS3Exception e)
            {
                // Only AmazonS3Exception is translated here; any other exception passes to the
                // caller unchanged.
                if (e.ErrorCode != null &&
                    (e.ErrorCode.Equals("InvalidAccessKeyId") ||
                     e.ErrorCode.Equals("InvalidSecurity")))
                {
                    throw new Exception("Check the provided AWS Credentials.");
                }
                else
                {
                    throw new Exception("Error occurred: " + e.Message);  
                }
            }
        }
    }
}
