/*
 * A multi-field rule that also keeps its own list of rule fields.
 */
using System.Collections.Generic;

namespace CECommon.Interfaces
{
    public interface IValidationRuleLookup : IValidationRuleMulti
    {
        List<IValidationRuleField> Fields { get; set; }
    }
}
