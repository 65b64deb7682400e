using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEActValidation.Settings.FieldFormatters;

namespace CEActValidation.Settings.ValidationRules;

/// <summary>
/// Represents a validation rule that checks a date field format and validity.
/// Validates that a date matches a specified format and optionally checks if
/// the date is within a certain number of days before or after a reference date.
/// </summary>
/// <remarks>
/// The reference date can be either today's date (dynamic) or a fixed date.
/// Date formats are resolved through <see cref="FieldFormatterDate"/> instances,
/// which handle parsing and formatting operations.
/// </remarks>
[Serializable]
public class ValidationRuleDate : ValidationRuleBase
{
    #region Events

    /// <summary>
    /// Event to get the field formatter from outside this library (since this is a settings library).
    /// </summary>
    /// <remarks>
    /// Subscribers receive a formatter ID and should return the corresponding
    /// <see cref="IFieldFormatter"/> instance or null if not found.
    /// </remarks>
    public static event Func<Guid, IFieldFormatter?>? GetFieldFormatter;

    #endregion

    #region Private variables

    /// <summary>
    /// Private backing field for the formatter identifier.
    /// </summary>
    private Guid       formatterId;

    /// <summary>
    /// Private backing field for the reference date.
    /// </summary>
    private DateTime   referenceDate;

    /// <summary>
    /// Private backing field for the today flag.
    /// </summary>
    private bool       isReferenceDateToday;

    #endregion

    #region Validation rule base interface implementation

    /// <summary>
    /// Gets the validation rule type identifier for date validation rules.
    /// </summary>
    /// <value>Always returns <see cref="ValidationRuleTypes.Date"/>.</value>
    public override ValidationRuleTypes ValidationRuleType { get; } = ValidationRuleTypes.Date;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationRuleDate"/> class.
    /// </summary>
    public ValidationRuleDate()
    {
        // This stores the construction time; if IsReferenceDateToday is later set, the getter
        // ignores this value anyway.
        ReferenceDate = DateTime.Now;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the identifier of the formatter to use for date processing.
    /// </summary>
    /// <value>
    /// A GUID representing the formatter configuration.
    /// Use <see cref="Guid.Empty"/> to indicate no custom formatter is assigned.
    /// </value>
    public Guid FormatterId
    {
        get => formatterId;
        set => formatterId = value;
    }

        /// <summary>
        /// Gets or sets the formatter object for date fields.
        /// </summary>
        /// <remarks>
        /// The formatter is resolved through <see cref="GetFieldFormatter"/> when subscribed,
        /// otherwise from the formatters collection.
        /// Returns null if the formatter is not found or if FormatterId is empty.
        /// </remarks>
        public FieldFormatterDate? Formatter
        {
            get
            {
                if (formatterId == Guid.Empty)
                    return null;

                // A subscribed resolver takes over completely; the collection is not consulted
                // even when the resolver returns null. Only the last subscriber's return value is
                // used.
                if (GetFieldFormatter != null)
                    return GetFieldFormatter(formatterId) as FieldFormatterDate;

                // A formatter of another type under this ID yields null here rather than an error.
                return FieldFormattersCollection.GetItem(formatterId) as FieldFormatterDate;
            }
            set
            {
                if (value == null)
                {
                    // A null formatter maps to Guid.Empty, which the getter treats as no
                    // formatter.
                    formatterId = default;
                }
                else
                {
                    formatterId = value.Id;
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference date used for days before/after validation.
        /// </summary>
        /// <remarks>
        /// When <see cref="IsReferenceDateToday"/> is true, this property returns the current date/time
        /// instead of the stored value. This allows for dynamic date validation against the current date.
        /// </remarks>
        public DateTime ReferenceDate
        {
            get
            {
                // The stored value is kept but hidden while the flag is true, so clearing the flag
                // brings back whatever was last stored.
                return IsReferenceDateToday ? DateTime.Now : referenceDate;
            }
            set
            {
                referenceDate = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the reference date should be the current date/time.
        /// </summary>
        /// <remarks>
        /// When set to true, sets <see cref="ReferenceDate"/> to <see cref="DateTime.Now"/>.
        /// When set to false, the custom <see cref="ReferenceDate"/> value is used for validation.
        /// </remarks>
        public bool IsReferenceDateToday
        {
            get => isReferenceDateToday;
            set
            {
                isReferenceDateToday = value;
                // The assignment only refreshes the hidden stored value; the getter already
                // returns the current time while the flag is set.
                if (value)
                    ReferenceDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets or sets whether to validate that the date is not too far in the past.
        /// </summary>
        /// <value>
        /// When true, the field date must not be earlier than <see cref="DaysBefore"/> 
        /// days before the reference date. Default is false.
        /// </value>
        public bool CheckDaysBefore { get; set; }

        /// <summary>
        /// Gets or sets whether to validate that the date is not too far in the future.
        /// </summary>
        /// <value>
        /// When true, the field date must not be later than <see cref="DaysAfter"/> 
        /// days after the reference date. Default is false.
        /// </value>
        public bool CheckDaysAfter { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of days before the reference date allowed.
        /// </summary>
        /// <value>
        /// Only applies when <see cref="CheckDaysBefore"/> is true. Default is 0.
        /// </value>
        public int DaysBefore { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of days after the reference date allowed.
        /// </summary>
        /// <value>
        /// Only applies when <see cref="CheckDaysAfter"/> is true. Default is 0.
        /// </value>
        public int DaysAfter { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the validation rule configuration to an XML element.
        /// </summary>
        /// <param name="xml">The XML document used to create the element nodes.</param>
        /// <returns>
        /// An <see cref="System.Xml.XmlElement"/> containing the serialized rule configuration,
        /// including all date-specific properties.
        /// </returns>
        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var xnMain = base.SaveToXml(xml);

            var xnCheckDaysBefore = xml.CreateElement("CheckDaysBefore") ?? throw new InvalidOperationException("Failed to create element 'CheckDaysBefore'");
            xnCheckDaysBefore.InnerText = CheckDaysBefore.ToString();
            xnMain.AppendChild(xnCheckDaysBefore);

            var xnCheckDaysAfter = xml.CreateElement("CheckDaysAfter") ?? throw new InvalidOperationException("Failed to create element 'CheckDaysAfter'");
            xnCheckDaysAfter.InnerText = CheckDaysAfter.ToString();
            xnMain.AppendChild(xnCheckDaysAfter);

            var xnDaysBefore = xml.CreateElement("DaysBefore") ?? throw new InvalidOperationException("Failed to create element 'DaysBefore'");
            xnDaysBefore.InnerText = DaysBefore.ToString();
            xnMain.AppendChild(xnDaysBefore);

            var xnDaysAfter = xml.CreateElement("DaysAfter") ?? throw new InvalidOperationException("Failed to create element 'DaysAfter'");
            xnDaysAfter.InnerText = DaysAfter.ToString();
            xnMain.AppendChild(xnDaysAfter);

            var xnIsReferenceDateToday = xml.CreateElement("IsReferenceDateToday") ?? throw new InvalidOperationException("Failed to create element 'IsReferenceDateToday'");
            xnIsReferenceDateToday.InnerText = IsReferenceDateToday.ToString();
            xnMain.AppendChild(xnIsReferenceDateToday);

            var xnFormatterId = xml.CreateElement("FormatterId") ?? throw new InvalidOperationException("Failed to create element 'FormatterId'");
            xnFormatterId.InnerText = FormatterId.ToString();
            xnMain.AppendChild(xnFormatterId);

            // With today as reference nothing is written, so a stored date is not persisted while
            // the flag is set.
            if (!IsReferenceDateToday)
            {
                var xnReferenceDate = xml.CreateElement("ReferenceDate") ?? throw new InvalidOperationException("Failed to create element 'ReferenceDate'");
                // The fixed format drops the DateTimeKind and any fractional seconds, so a
                // reloaded reference date can differ below one second. It is written in the
                // invariant culture, as it is read.
                xnReferenceDate.InnerText = ReferenceDate.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                xnMain.AppendChild(xnReferenceDate);
            }

            return xnMain;
        }

        /// <summary>
        /// Loads the validation rule configuration from an XML node.
        /// </summary>
        /// <param name="xnMain">
        /// The XML node containing the configuration to load.
        /// </param>
        /// <param name="optional">
        /// Whether the configuration elements are optional.
        /// </param>
        /// <returns>
        /// This <see cref="ValidationRuleDate"/> instance populated with the loaded configuration.
        /// </returns>
        public override ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            CheckDaysBefore = SettingsLoader.LoadBoolean(xnMain, "CheckDaysBefore", optional);
            CheckDaysAfter = SettingsLoader.LoadBoolean(xnMain, "CheckDaysAfter", optional);
            DaysBefore = SettingsLoader.LoadInteger(xnMain, "DaysBefore", optional);
            DaysAfter = SettingsLoader.LoadInteger(xnMain, "DaysAfter", optional);
            // The flag must be loaded before the reference date, because the date is only read
            // when it is false.
            IsReferenceDateToday = SettingsLoader.LoadBoolean(xnMain, "IsReferenceDateToday", optional);
            FormatterId = SettingsLoader.LoadGuid(xnMain, "FormatterId", optional);

            if (!IsReferenceDateToday)
            {
                // When the flag is true the stored date keeps whatever the constructor or an
                // earlier load left there.
                ReferenceDate = SettingsLoader.LoadDateTime(xnMain, "ReferenceDate", optional);
            }

            return this;
        }

        /// <summary>
        /// Validates that a date field's alternative matches the specified date format and optionally
        /// checks if the date is within the configured range relative to the reference date.
        /// </summary>
        /// <param name="doc">
        /// The workflow document being processed.
        /// </param>
        /// <param name="field">
        /// The extraction result field containing the date value being extracted from the document.
        /// </param>
        /// <param name="currAlternative">
        /// The current alternative value being validated, which will be parsed and formatted as a date.
        /// </param>
        /// <param name="subField">
        /// The sub-field within the validation rule. Not used in date validation.
        /// </param>
        /// <param name="docProcess">
        /// The document processing context. Not used in date validation.
        /// </param>
        /// <param name="progress">
        /// An optional progress reporter. Not used in date validation.
        /// </param>
        /// <param name="ct">
        /// A cancellation token passed on to the date formatter.
        /// </param>
        /// <param name="validationSettings">
        /// Optional validation settings. Not used in date validation.
        /// </param>
        /// <returns>
        /// A ValidationRuleResult indicating whether the date field is valid based on the format and range rules.
        /// </returns>
        public override IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess, IProgress<ProgressMessage>? progress, CancellationToken ct, SettingsProfile? validationSettings = null)
        {
            try
            {
                // An empty or whitespace value never reaches the formatter; it is accepted or
                // rejected purely on AllowEmptyField.
                if (string.IsNullOrWhiteSpace(currAlternative.Value))
                {
                    if (AllowEmptyField)
                        return new ValidationRuleResult(true);
                    return new ValidationRuleResult(false, "Date cannot be empty");
                }
                // When IsReferenceDateToday is set, the clock is read once here so both range
                // checks compare against the same instant rather than two slightly different ones.
                var refDate = IsReferenceDateToday ? DateTime.Now : ReferenceDate;
                // With no formatter ID, or an ID that resolves to nothing or to a non-date
                // formatter, a default FieldFormatterDate is used, so the rule still normalises
                // and parses instead of failing on a null.
                var formatter = Formatter ?? new FieldFormatterDate();

                // The normalised text is written back into the alternative, so a passing value
                // leaves the field in the formatter's output format; a value that later fails the
                // range check has already been rewritten too.
                currAlternative.Value = formatter.FormatValue(currAlternative.Value, null, null, ct);

                // Parsing uses the same formatter's OutputFormat with the invariant culture, so
                // the text produced on the line above must round-trip exactly; any mismatch throws
                // and is reported as an invalid format.
                var fieldDate = DateTime.ParseExact(currAlternative.Value, formatter.OutputFormat, System.Globalization.CultureInfo.InvariantCulture);
                if (CheckDaysBefore)
                {
                    // The bound includes the time of day of the reference date. With a reference
                    // of 10 March 14:00 and DaysBefore 5, the limit is 5 March 14:00, so a field
                    // date of 5 March (midnight) is rejected.
                    if (refDate.AddDays(DaysBefore * -1) > fieldDate)
                    {
                        return new ValidationRuleResult(false, "Date cannot be more then " + DaysBefore.ToString() + " days in the past");
                    }
                }
                if (CheckDaysAfter)
                {
                    // Likewise with DaysAfter 5 the limit is 15 March 14:00, so 15 March passes
                    // but 16 March fails. A negative DaysAfter moves the limit into the past.
                    if (refDate.AddDays(DaysAfter) < fieldDate)
                    {
                        return new ValidationRuleResult(false, "Date cannot be more then " + DaysAfter.ToString() + " days in the future");
                    }
                }
                return new ValidationRuleResult(true);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                return new ValidationRuleResult(false, "Date is not in a valid format");
            }
        }

        /// <summary>
        /// Checks whether this validation rule uses the specified formatter ID.
        /// </summary>
        /// <param name="id">The formatter ID to check.</param>
        /// <returns>True if this rule uses the specified formatter ID, otherwise false.</returns>
        public override bool HasFormatterId(Guid id) => FormatterId.Equals(id);

        /// <summary>
        /// Replaces the formatter ID used by this validation rule.
        /// </summary>
        /// <param name="oldId">The old formatter ID to replace.</param>
        /// <param name="newId">The new formatter ID to use.</param>
        public override void ReplaceFormatterId(Guid oldId, Guid newId)
        {
            // Only an exact match is swapped, so rules using other formatters are left alone.
            if (FormatterId.Equals(oldId))
                FormatterId = newId;
        }

        #endregion
    }
