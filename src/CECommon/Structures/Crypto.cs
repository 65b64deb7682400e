/*
 * Writes a list of OCR lines or a whole batch to a file as indented JSON with Newtonsoft.Json,
 * both through one shared settings object.
 */
using System.Collections.Generic;
using System.IO;
using CECommon.Interfaces;
using Newtonsoft.Json;

namespace CECommon.Structures
{
    /// <summary>
    /// Writes the files the validation module reads back: the batch and the OCR results, as JSON
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Auto adds a type name wherever the runtime type differs from the declared one, so
        /// interface-typed members can be read back as their concrete types; reference loops are
        /// skipped instead of throwing.
        /// </summary>
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented
        };

        public static void SerializeOcrResults(string path, List<OcrLine> ocrResults, int processId)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(ocrResults, settings));
        }

        public static void SerializeDocProcess(string path, IDocumentProcess docProcess)
        {
            // Giving IDocumentProcess as the declared type makes Auto write the concrete batch
            // type at the root too.
            File.WriteAllText(path, JsonConvert.SerializeObject(docProcess, typeof(IDocumentProcess), settings));
        }
    }
}
