/*
 * Shared base for JSON messages: each carries a cmd string, is parsed from JSON into a chosen
 * subtype and is written back out as JSON by ToString.
 */
using System;
using Newtonsoft.Json;

namespace LoraOrion
{
    public class LoraOrion_Base
    {
        public string cmd;

        /// <summary>
        /// Any exception during parsing yields default(T), which is null here because T is a class.
        /// </summary>
        public static T DeserializeJSON<T>(string json_string) where T : LoraOrion_Base, new()
        {
            var _result = new T();
            try
            {
                _result = JsonConvert.DeserializeObject<T>(json_string);

            }
            catch (JsonSerializationException ex)
            {
                return default(T);
            }
            catch (Exception ex)
            {
                return default(T);
            }
            return _result;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
