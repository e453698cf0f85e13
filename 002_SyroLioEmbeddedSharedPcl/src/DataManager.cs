/*
 * Fetches a city's transit data from a fixed web service and decodes it. Most public calls build a
 * URL from the base address, the normalised city name and an endpoint path. They then go through
 * one of two helpers: one reads the response body as text for JSON decoding, and the other hands
 * back the body as a stream for files. Every request uses the shared static HttpClient, so it must
 * be assigned before the first call. The cached version comes from DataStorageService, so a caller
 * can compare it with GetVersionAsync before downloading data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using PCLStorage;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SyroLio.Embedded.Shared.Pcl
{
	public static class DataManager
	{
        private const string HttpSyroliomobileAzurewebsitesNetPoiserviceSvc = @"https://transit-data.example/PoiService.svc/";
        /// <summary>
        /// This class never creates or disposes this client, so the caller must set it before any
        /// fetch.
        /// </summary>
        public static HttpClient HttpClient { get; set; }

        /// <summary>
        /// Reads the cached version.json. DataStorageService.GetData returns an empty string when
        /// the file or folder is missing, so a first run yields 0, while a file holding 3 yields 3.
        /// </summary>
        public static async Task<int> GetLocalVersionAsync()
        {
            int currentVersion = 0;
            string localVersion = await DataStorageService.GetData("version.json");

            if (!String.IsNullOrEmpty(localVersion))
                currentVersion = JsonConvert.DeserializeObject<int>(localVersion);

            return currentVersion;
        }

        public static async Task<string> GetConnectionInfo(string cityNormalised)
        {
            return await GetWebServiceAs<string>(HttpSyroliomobileAzurewebsitesNetPoiserviceSvc + cityNormalised + "/GetConnectionInfo/");
        }

        public static async Task<int> GetVersionAsync(string cityNormalised)
        {
            return await GetWebServiceAs<int>(HttpSyroliomobileAzurewebsitesNetPoiserviceSvc + cityNormalised + "/GetDataVersion/");
        }

        /// <summary>
        /// Uses the service root with no city segment. Each array entry arrives as a JSON object
        /// that TupleConverter turns into a pair of strings.
        /// </summary>
        public static async Task<Tuple<string, string>[]> GetFleetCitiesAsync()
        {
            string json = await GetWebServiceAsJson(@"https://transit-data.example/PoiService.svc/GetFleetCities/");
            var jsonOption = new JsonSerializerSettings();
            jsonOption.Converters.Add(new TupleConverter<string, string>());
            return JsonConvert.DeserializeObject<Tuple<string, string>[]>(json, jsonOption);
        }

        public static async Task<string> GetPoiAsJsonAsync(string cityNormalised)
        {
            return await GetWebServiceAsJson(HttpSyroliomobileAzurewebsitesNetPoiserviceSvc + cityNormalised + "/GetPoiList/");
        }

        public static async Task<List<string>> GetPictoList(string cityNormalised)
        {
            return await GetWebServiceAs<List<string>>(HttpSyroliomobileAzurewebsitesNetPoiserviceSvc + cityNormalised +  "/GetLinePictoList/");
        }

        /// <summary>
        /// The line name becomes a path segment: city "x" and line "A" give .../x/A/picto. A
        /// failure status returns null.
        /// </summary>
        public static async Task<Stream> GetPictoLine(string cityNormalised, string line)
        {
            return await GetWebServiceAsFile(HttpSyroliomobileAzurewebsitesNetPoiserviceSvc + cityNormalised + "/" + line + "/picto");
        }

        /// <summary>
        /// The version goes in as the last path segment, so version 12 requests .../GetData/12.
        /// </summary>
        public static async Task<Stream> GetData(string cityNormalised, int remoteVersion)
        {
            return await GetWebServiceAsFile(HttpSyroliomobileAzurewebsitesNetPoiserviceSvc + cityNormalised + "/GetData/" + remoteVersion.ToString());
        }


        /// <summary>
        /// A failed request yields default(T): zero for the version, null for lists and strings.
        /// </summary>
        private static async Task<T> GetWebServiceAs<T>(string url)
        {
            string json = await GetWebServiceAsJson(url);

            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
        /// <summary>
        /// A non-success status returns null instead of throwing. The using disposes the response
        /// on both paths, after the body has already been copied into a string.
        /// </summary>
        private static async Task<string> GetWebServiceAsJson(string url)
        {
            var uri = new Uri(url);
            using (var resultat = await HttpClient.GetAsync(uri))
            {
                if (resultat.IsSuccessStatusCode)
                {
                    string content = await resultat.Content.ReadAsStringAsync();
                    return content;
                }
                return null;
            }
        }


        /// <summary>
        /// Unlike the JSON helper, this does not dispose a successful response, because its content
        /// stream is handed to the caller to read. On failure the response is disposed and null is
        /// returned.
        /// </summary>
        private static async Task<Stream> GetWebServiceAsFile(string url)
        {
            var uri = new Uri(String.Format(url, ""));
            var resultat = await HttpClient.GetAsync(uri);

            if (resultat.IsSuccessStatusCode)
            {
                return await resultat.Content.ReadAsStreamAsync();
            }
            resultat.Dispose();
            return null;
        }

        /// <summary>
        /// Reads a Tuple&lt;U, V&gt; from a JSON object with properties m_Item1 and m_Item2.
        /// CanConvert limits it to that exact tuple type, so every other type gets the serializer's
        /// default handling.
        /// </summary>
        public class TupleConverter<U, V> : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Tuple<U, V>) == objectType;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null becomes a null tuple before JObject.Load runs, which expects an
                // object.
                if (reader.TokenType == JsonToken.Null)
                    return null;

                JObject obj = JObject.Load(reader);

                // Both properties must be present; each is converted to its own type parameter.
                return new Tuple<U, V>(obj["m_Item1"].ToObject<U>(), obj["m_Item2"].ToObject<V>());
            }

            /// <summary>
            /// Writing goes back to the serializer, so the tuple is written in its usual format
            /// rather than as a custom one.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, value);
            }
        }
    }
}
