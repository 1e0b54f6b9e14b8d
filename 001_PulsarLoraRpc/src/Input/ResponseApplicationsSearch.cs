/*
 * Data contracts for an application search reply, which Newtonsoft.Json fills by member name;
 * GetApplicationID scans result for an exact name and parses the matching item's id as an integer.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pulsar.LoraRpc.Input
{
    #region Data contracts

    internal class ResponseApplicationsSearch
    {
        /// <summary>
        /// Kept as a string, unlike the int totalCount of the device listing.
        /// </summary>
        public string totalCount { get; set; }

        public List<ApplicationsSearchItem> result;

        /// <summary>
        /// Returns null only when the JSON can't be mapped to these types; malformed JSON text
        /// raises JsonReaderException, which is not caught here.
        /// </summary>
        public static ResponseApplicationsSearch DeserializeJSON(string json_string)
        {
            try
            {
                return JsonConvert.DeserializeObject<ResponseApplicationsSearch>(json_string);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }
    }

    public class ApplicationsSearchItem
    {
        public string description { get; set; }

        public string id { get; set; }

        public string name { get; set; }

        public string organizationID { get; set; }

        public string serviceProfileID { get; set; }

        public string serviceProfileName { get; set; }
    }

    #endregion
}
