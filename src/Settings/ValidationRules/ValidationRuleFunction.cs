using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEActValidation.Settings.ValidationRules.ValidationRuleFunctions;

namespace CEActValidation.Settings.ValidationRules;

/// <summary>
/// Represents a validation rule that executes a specific validation function
/// to check document data against business rules or regulatory requirements.
/// </summary>
/// <remarks>
/// This validation rule allows executing validation functions such as
/// IBAN validation, SSN validation and VAT validation. The validation function
/// returns a validation result indicating whether the field data is valid or not.
/// </remarks>
[Serializable]
public class ValidationRuleFunction : ValidationRuleBase
{
    #region Validation rule base interface implementation

    /// <summary>
    /// Gets the type of validation rule this instance represents.
    /// </summary>
    /// <value>
    /// Returns <see cref="ValidationRuleTypes.Function"/> indicating that this rule
    /// performs validation using a specific validation function.
    /// </value>
    public override ValidationRuleTypes ValidationRuleType { get; } = ValidationRuleTypes.Function;

    #endregion

    #region Private variables

    /// <summary>
    /// Function to validate field value.
    /// </summary>
    private FunctionBase function;

    /// <summary>
    /// Type of validation function.
    /// </summary>
    private ValidationRuleFunctionTypes validationRuleFunctionType;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationRuleFunction"/> class.
    /// </summary>
    public ValidationRuleFunction()
    {
        // The field starts at the enum's default, so setting Iban here differs from it only if
        // Iban is not that default; otherwise the setter's change check skips the switch and
        // FunctionTypeObject stays null.
        FunctionType = ValidationRuleFunctionTypes.Iban;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Function to validate field value.
    /// </summary>
    public FunctionBase FunctionTypeObject
    {
        get => function;
        set
        {
            function = value;
            // Assigning an object also realigns FunctionType to its type, without running the
            // FunctionType setter, so the two cannot drift apart; assigning null keeps the
            // previous type.
            if (value != null)
                validationRuleFunctionType = value.FunctionType;
        }
    }

    /// <summary>
    /// Type of validation function.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public ValidationRuleFunctionTypes FunctionType
    {
        get => validationRuleFunctionType;
        set
        {
            // Setting the same type again does not replace the object, so its loaded or configured
            // state survives a repeated assignment.
            if (validationRuleFunctionType != value)
            {
                validationRuleFunctionType = value;
                switch (validationRuleFunctionType)
                {
                    case ValidationRuleFunctionTypes.Iban:
                        // Each type change creates a fresh function object, discarding any
                        // settings held by the previous one.
                        FunctionTypeObject = new FunctionIban();
                        break;

                    case ValidationRuleFunctionTypes.Ssn:
                        FunctionTypeObject = new FunctionSsn();
                        break;

                    case ValidationRuleFunctionTypes.Vat:
                        FunctionTypeObject = new FunctionVat();
                        break;

                    default:
                        // The stored type has already changed before this throws, so after an
                        // unknown value the type and the object no longer match.
                        throw new NotImplementedException("Unknown ocr engine type: " + validationRuleFunctionType.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Validates the alternative values for a function-based validation rule.
    /// </summary>
    /// <param name="doc">The workflow document being validated.</param>
    /// <param name="field">The extraction result field containing the value to validate.</param>
    /// <param name="currAlternative">The current alternative value being validated.</param>
    /// <param name="subField">The sub-field being validated. Not used in function validation.</param>
    /// <param name="docProcess">The document process context, providing the process ID (0 when null).</param>
    /// <param name="progress">The progress reporter passed on to the validation function.</param>
    /// <param name="ct">The cancellation token passed on to the validation function.</param>
    /// <param name="validationSettings">The validation settings profile. Optional and defaults to null.</param>
    /// <returns>A validation rule result indicating whether the field value passed validation.</returns>
    public override IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess, IProgress<ProgressMessage>? progress, CancellationToken ct, SettingsProfile? validationSettings = null) => FunctionTypeObject.Validate(doc, field, currAlternative, docProcess?.ProcessId != null ? docProcess.ProcessId : 0, progress, ct);

    /// <summary>
    /// Serializes the validation rule configuration to an XML element.
    /// </summary>
    /// <param name="xml">The XML document used to create the XML element structure.</param>
    /// <returns>An <see cref="System.Xml.XmlElement"/> containing the serialized validation rule configuration.</returns>
    public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
    {
        var xnMain = base.SaveToXml(xml);

        var xnFunctionType = xml.CreateElement("FunctionType") ?? throw new InvalidOperationException("Failed to create element 'FunctionType'");
        // The type is written as its integer value, so renumbering the enum would change the
        // meaning of saved settings.
        xnFunctionType.InnerText = ((int)FunctionType).ToString();
        xnMain.AppendChild(xnFunctionType);

        // The nested element must be named FunctionTypeObject, since loading looks up a child by
        // that name.
        xnMain.AppendChild(FunctionTypeObject.SaveToXml(xml));

        return xnMain;
    }

    /// <summary>
    /// Loads validation rule configuration from an XML node.
    /// </summary>
    /// <param name="xnMain">The XML node containing the configuration to load.</param>
    /// <param name="optional">Whether the configuration elements are optional.</param>
    /// <returns>This validation rule instance populated with the loaded configuration.</returns>
    public override ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
    {
        base.LoadFromXml(xnMain, optional);

        // The type is applied first so that the correct function object exists before its own
        // settings are loaded into it.
        FunctionType = (ValidationRuleFunctionTypes)SettingsLoader.LoadInteger(xnMain, "FunctionType", optional);
        // If the child element is absent, SelectSingleNode returns null and that null is handed to
        // the function's loader.
        FunctionTypeObject.LoadFromXml(xnMain.SelectSingleNode("FunctionTypeObject"), optional);

        return this;
    }

    #endregion
}
