using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CEScriptObjects
{
    /// <summary>
    /// What a script sees of a field: its name and value; setting Value changes the field
    /// </summary>
    public class SCExtractionResult
    {
        private IExtractionResult result;

        public void Initialize(IExtractionResult result)
        {
            this.result = result;
        }

        public string Name => result.ExtractionField?.Name;

        /// <summary>
        /// The value of the field's first alternative
        /// </summary>
        public string Value
        {
            get { return result.Value; }
            set { result.Value = value; }
        }

        internal static List<SCExtractionResult> Wrap(IExtractionResults results)
        {
            return (results?.Results ?? new List<IExtractionResult>()).Select(p =>
            {
                var field = new SCExtractionResult();
                field.Initialize(p);
                return field;
            }).ToList();
        }
    }
}
