using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;
using Newtonsoft.Json;

namespace CECommon.Structures
{
    /// <summary>
    /// One extracted field: Value and ErrDescription are those of the first alternative
    /// </summary>
    public class ExtractionResult : IExtractionResult
    {
        public List<IAlternative> Alternatives { get; set; } = new List<IAlternative>();

        public string Value
        {
            get { return Alternatives.FirstOrDefault()?.Value; }
            set
            {
                if (!Alternatives.Any())
                    Alternatives.Add(new Alternative());
                Alternatives[0].Value = value;
            }
        }

        [JsonIgnore]
        public string ErrDescription => Alternatives.FirstOrDefault()?.ErrDescription;
        public IExtractionField ExtractionField { get; set; }
        public TrainingStates TrainingState { get; set; }
        public bool IsValidationConfirmed { get; set; }
        public bool IsValidationConfirmUntrained { get; set; }
        public bool IsValidationConfirmedInitial { get; set; }
        public bool IsValidationAlwaysValid { get; set; }
        public bool IsValidationFieldRequired { get; set; }

        /// <summary>
        /// False when an alternative failed a rule, or when a required field is blank
        /// </summary>
        [JsonIgnore]
        public bool IsValidationValid =>
            !Alternatives.Any(p => p.IsValidationRuleValid == false) &&
            !(IsValidationFieldRequired && string.IsNullOrWhiteSpace(Value));
    }
}
