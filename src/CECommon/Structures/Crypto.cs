using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CECommon.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CECommon.Structures
{
    /// <summary>
    /// Writes the files the validation module reads back: the batch and the OCR results, as JSON
    /// </summary>
    public static class Crypto
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            ContractResolver = new StoredMembersResolver()
        };

        /// <summary>
        /// Leaves out computed properties (a getter with no field behind it): they cannot be read
        /// back, and the batch's document views would write every document again
        /// </summary>
        class StoredMembersResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                if (!property.Writable && member is PropertyInfo info && info.DeclaringType.GetField("<" + info.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic) == null)
                {
                    property.Ignored = true;
                }
                return property;
            }
        }

        public static void SerializeOcrResults(string path, List<OcrLine> ocrResults, int processId)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(ocrResults, settings));
        }

        public static void SerializeDocProcess(string path, IDocumentProcess docProcess)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(docProcess, typeof(IDocumentProcess), settings));
        }
    }
}
