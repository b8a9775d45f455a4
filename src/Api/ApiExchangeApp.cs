/*
 * Plain data record for an exchange app entry, filled by a JSON serializer and exposing a derived
 * key.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace DorreTor.Api
{
    public class ApiExchangeApp
    {
        public string name;

        public string windows_store;

        public string windows_app;

        public string image;

        public string click;

        public string view;

        public string analyze;

        /// <summary>
        /// Key is the hex form of image's string hash, not serialized; reading it throws when image
        /// is null.
        /// </summary>
        [IgnoreDataMember]
        public string key
        {
            get
            {
                return image.GetHashCode().ToString("x");
            }
        }
    }
}
