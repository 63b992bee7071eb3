/*
 * Identifies a piece of remote content by bucket, content and bundle name. It can be built from a
 * JSON object or from strings, and written back to JSON. Equality and hashing compare all three
 * names, so an instance can serve as a dictionary or set key.
 */
using System.Text;

namespace Renratix.Util
{
    public class RemoteContentIdentifier
    {
        public readonly string BucketName;
        public readonly string ContentName;
        public readonly string BundleName;

        /// <summary>
        /// Any key missing from the JSON leaves that name null. A missing "bundleName" copies
        /// ContentName, which may itself be null.
        /// </summary>
        public RemoteContentIdentifier(JSONObject obj)
        {
            if(obj.ContainsKey("bucketName"))
            {
                BucketName = obj.GetString("bucketName");
            }

            if(obj.ContainsKey("contentName"))
            {
                ContentName = obj.GetString("contentName");
            }

            if(obj.ContainsKey("bundleName"))
            {
                BundleName = obj.GetString("bundleName");
            }
            else
            {
                BundleName = ContentName;
            }
        }

        public RemoteContentIdentifier(string bucketName, string contentName, string bundleName = null)
        {
            BucketName = bucketName;
            ContentName = contentName;
            // For example, ("b", "level1") with no bundle name gives BundleName "level1".
            BundleName = bundleName ?? ContentName;
        }

        public bool HasContent
        {
            get
            {
                return !string.IsNullOrEmpty(ContentName);
            }
        }

        /// <summary>
        /// Converts to a human-readable string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return ToJSON().ToString();
        }

        public virtual JSONObject ToJSON(JSONObject obj=null)
        {
            if(obj == null)
            {
                obj = new JSONObject();
            }

            if(BucketName != null)
            {
                obj["bucketName"] = BucketName;
            }

            if(ContentName != null)
            {
                obj["contentName"] = ContentName;
            }

            // BundleName is left out when it matches ContentName, so parsing this output again
            // restores the same value through the constructor's fallback.
            if(BundleName != null && BundleName != ContentName)
            {
                obj["bundleName"] = BundleName;
            }

            return obj;
        }

        #region Equality and equality-based containers
        public override bool Equals(object obj)
        {
            RemoteContentIdentifier other = obj as RemoteContentIdentifier;
            // String == compares ordinally, so names that differ only in case make two identifiers
            // unequal.
            return other != null &&
                BucketName == other.BucketName &&
                ContentName == other.ContentName &&
                BundleName == other.BundleName;
        }

        public override int GetHashCode()
        {
            // Null names hash as fixed placeholder strings, so a partly filled identifier can
            // still be hashed without a null check failing.
            return (BucketName ?? "bucket").GetHashCode() ^
                (ContentName ?? "content").GetHashCode() ^
                (BundleName ?? "bundle").GetHashCode();
        }
        #endregion
    }
}
