// Stand-in for the Aliyun OSS SDK, which no registry serves. The cloud store is a local folder:
// PutBigObject stores the file's bytes as that key of that bucket under the temp folder "oss".
using System;
using System.IO;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class ObjectMetadata
    {
    }

    public class OssClient
    {
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
        }

        public void PutBigObject(string bucketName, string key, string fileToUpload, ObjectMetadata metadata, long partSize)
        {
            string target = Path.Combine(Path.GetTempPath(), "oss", bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            try
            {
                File.Copy(fileToUpload, target, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                throw new OssException("FileNotReadable", e.Message, Guid.NewGuid().ToString("N"), "localhost");
            }
        }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string errorCode, string message, string requestId, string hostId) : base(message)
        {
            ErrorCode = errorCode;
            RequestId = requestId;
            HostId = hostId;
        }

        public string ErrorCode { get; private set; }
        public string RequestId { get; private set; }
        public string HostId { get; private set; }
    }
}
