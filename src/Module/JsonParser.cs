using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DorreTor.Module
{
    /// <summary>
    /// JSON to model and back with DataContractJsonSerializer. Null, empty or malformed input
    /// gives default(T).
    /// </summary>
    public static class JsonParser
    {
        /// <summary>
        /// Parses a JSON string; also callable as json.Parse&lt;T&gt;().
        /// </summary>
        public static T Parse<T>(this string json)
        {
            if (string.IsNullOrEmpty(json))
                return default(T);
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return Parse<T>(stream);
            }
        }

        /// <summary>
        /// Parses JSON read from stream.
        /// </summary>
        public static T Parse<T>(Stream stream)
        {
            if (stream == null)
                return default(T);
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// The JSON text of value.
        /// </summary>
        public static string Encode<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Encode(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Writes the JSON of value to stream.
        /// </summary>
        public static void Encode<T>(Stream stream, T value)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            serializer.WriteObject(stream, value);
        }

        /// <summary>
        /// GETs url and passes the parsed model, or default(T) on failure, to complate on the
        /// caller's thread context.
        /// </summary>
        public static void ParseUrl<T>(string url, Action<T> complate)
        {
            Http.Get(url, (json) =>
            {
                if (complate != null)
                    complate(Parse<T>(json));
            });
        }
    }
}
