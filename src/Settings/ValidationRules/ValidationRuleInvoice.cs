/*
 * Checks the arithmetic of an invoice: net amounts, costs and discount plus tax amounts must add
 * up to the total within a tolerance, and each net/tax pair must fit one of the country's tax
 * rates, which are loaded from a local database. ExecuteMulti maps the rule's fields to the
 * document's extraction results through the validation fields linked to this rule, removes minus
 * signs, and fills in missing net or tax amounts from the rates. It can re-run an amounts locator,
 * then checks tax rates, totals, subtotals and currency. One shared result object collects the
 * verdict and is written to the first alternative of every mapped field. The locator, formatter
 * and databases are stored only as Guids and are resolved on each access, through the static
 * events when a handler is attached and otherwise through the shared collections. SaveToXml and
 * LoadFromXml round-trip the settings under matching element names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings.FieldFormatters;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;

namespace CEActValidation.Settings.ValidationRules
{
    /// <summary>
    /// Validation rule for validating the mathematical correctness of an invoice
    /// </summary>
    [Serializable]
    public class ValidationRuleInvoice : ValidationRuleBase, IValidationRuleLookup, IValidationRuleMulti
    {
        #region Variables and Properties

        /// <summary>
        /// These resolvers are static, so every instance of the rule shares them. When a handler is
        /// attached it takes precedence over the shared collections. With several handlers
        /// attached, a Func event returns the value of the last one invoked.
        /// </summary>
        public static event Func<Guid, ILocator> GetLocator;
        public static event Func<Guid, IFieldFormatter> GetFieldFormatter;
        public static event Func<Guid, BaseDataset> GetDatabaseSettings;

        // Flag indicating what kind of validation this is (for rule sorting purposes mostly)
        public override ValidationRuleTypes ValidationRuleType => ValidationRuleTypes.InvoiceCalculations;

        // Tolerance for the difference to still consider the calculation correct
        public decimal Tolerance { get; set; } = 0.01M;

        /// <summary>
        /// Constructor of the ValidationRuleInvoice which defines the fields of the rule
        /// </summary>
        public ValidationRuleInvoice()
        {
            // The order of this list is part of the contract. ExecuteMulti reads Fields by index:
            // 0 Currency, 1-5 NetAmount0-4, 6-9 TaxAmount1-4, 10-13 TaxRate1-4, 14 SubTotal, 15
            // TaxTotal, 16 Total, 17-18 Cost1-2 and 19 Discount. Inserting or reordering entries
            // silently maps the wrong results. Entries 20 and 21 are not read by ExecuteMulti.
            Fields = new List<IValidationRuleField>
            {
                new ValidationRuleInvoiceField
                {
                    // Each fixed Guid is compared with ValidationRuleFieldId and
                    // ValidationRuleFieldId2 of the document's validation fields in GetFieldResult
                    // and GetMappedField. Changing one breaks the link to every existing mapping
                    // of that field.
                    Id = new Guid("6D7F0777-05F3-478E-A2A8-D2194EE947FC"), Name = "Currency"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("BB589B74-14FF-4D6E-97F3-1D43FAE4E481"), Name = "NetAmount0"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("2BD26F8B-46A4-41E0-B8BE-AF21A23E2474"), Name = "NetAmount1"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("6C56F1E5-6C5C-4C8C-90BB-5D0CFF23216D"), Name = "NetAmount2"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("FD37739D-DD79-47EA-8034-1E45F5040F75"), Name = "NetAmount3"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("1FAD0504-4E3C-450F-9ADA-9BFA9F353693"), Name = "NetAmount4"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("272C477C-55A2-4737-9FB9-96EB007355B8"), Name = "TaxAmount1"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("7D3C0738-231B-41B8-B36A-931F304E328F"), Name = "TaxAmount2"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("76F00AE2-79AC-4122-B7A9-FC19D850A8C6"), Name = "TaxAmount3"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("5D6396F7-F933-4DF0-B036-369B0443BDD1"), Name = "TaxAmount4"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("60405AC9-B628-4A51-BDE8-C16BF098B65C"), Name = "TaxRate1"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("BB61548F-61D0-495C-85A4-4FC45EA8C5AD"), Name = "TaxRate2"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("61879D6C-16FE-47AA-8DE9-4EFBF0548330"), Name = "TaxRate3"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("F1C3116D-0286-4AD8-9452-5402A5946220"), Name = "TaxRate4"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("C434D2F5-9D01-4CC1-BC2B-849C35A68815"), Name = "SubTotal"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("D4EAB8BA-1820-4FD2-926A-F525BE993A13"), Name = "TaxTotal"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("86CE792A-E739-40F4-A0D0-D4911971EA1A"), Name = "Total"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("0FBAB75F-011F-4178-A5AE-82F860C09C29"), Name = "Cost1"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("9F3F3403-D516-4817-AED5-F54756371716"), Name = "Cost2"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("9899783E-1146-41B0-AB45-45A02DBC11FB"), Name = "Discount"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("583C85A2-3E9E-4EA1-954A-7919098BE6CC"), Name = "InvoiceNumber"
                },
                new ValidationRuleInvoiceField
                {
                    Id = new Guid("C279214E-A6F9-4572-9BA8-E8012FCF5247"), Name = "InvoiceDate"
                }
            };
        }

        /// <summary>
        /// The first two characters of this result's value are matched, ignoring case, against the
        /// first column of the tax rate records. When this is blank, the first record is used. When
        /// a name is set but no result carries it, ExecuteMulti throws before validating.
        /// </summary>
        public string FieldCountry { get; set; } // FieldName that determines the country and therefore the taxrates

        /// <summary>
        /// When the named result holds any non-blank value other than "0", "false" (any case) or
        /// "F", the rule's verdict is forced to valid. This also applies when an exception was
        /// caught. A configured name that is missing from the document makes ExecuteMulti throw.
        /// </summary>
        public string FieldOverride { get; set; } // Override the rule, if a result field is found with the same name

        /// <summary>
        /// Guid.Empty means no formatter is configured. GetFieldResult and UpdateFieldValue then
        /// fall back to a new FieldFormatterAmount.
        /// </summary>
        private Guid formatterId;

        /// <summary>
        /// Unlike the other id properties, this setter has no Guid.Empty guard, so it can clear the
        /// formatter directly.
        /// </summary>
        public Guid FormatterId
        {
            get => formatterId;
            set => formatterId = value;
        }

        /// <summary>
        /// The formatter is resolved again on every read and is never cached. The "as" cast returns
        /// null when the resolved object is not a FieldFormatterAmount, and callers then use the
        /// default amount formatter.
        /// </summary>
        public FieldFormatterAmount Formatter
        {
            get
            {
                if (formatterId.Equals(default(Guid)))
                {
                    return null;
                }

                // If external event add, return that object
                if (GetFieldFormatter != null)
                {
                    return GetFieldFormatter(formatterId) as FieldFormatterAmount;
                }

                // If collections are available, return that object
                return FieldFormattersCollection.GetItem(formatterId) as FieldFormatterAmount;
            }
            // Setting null clears the id. Otherwise only the object's Id is kept, not the object
            // itself.
            set
            {
                if (value == null)
                {
                    formatterId = default(Guid);
                }
                else
                {
                    formatterId = value.Id;
                }
            }
        }

        protected Guid locatorAmountsId;

        /// <summary>
        /// The setter ignores Guid.Empty, so assigning an empty id keeps the previous one. Only
        /// LocatorAmounts = null clears it.
        /// </summary>
        public Guid LocatorAmountsId
        {
            get => locatorAmountsId;
            set
            {
                if (!value.Equals(default(Guid)))
                {
                    locatorAmountsId = value;
                }
            }
        }

        /// <summary>
        /// The locator is resolved on each read: first the GetLocator event, then
        /// LocatorsCollection. It returns null when no id is set.
        /// </summary>
        public ILocator LocatorAmounts
        {
            get
            {
                if (locatorAmountsId.Equals(default(Guid)))
                {
                    return null;
                }

                // If external event add, return that object
                if (GetLocator != null)
                {
                    return GetLocator(locatorAmountsId);
                }

                // If collection of objects is imported, return that object
                return LocatorsCollection.GetItem(locatorAmountsId);
            }
            set
            {
                if (value == null)
                {
                    locatorAmountsId = default(Guid);
                }
                else
                {
                    locatorAmountsId = value.Id;
                }
            }
        }

        private Guid taxRatesDatabaseId;

        /// <summary>
        /// Guid.Empty is ignored here just as for LocatorAmountsId. Use TaxRatesDatabase = null to
        /// clear the id.
        /// </summary>
        public Guid TaxRatesDatabaseId
        {
            get => taxRatesDatabaseId;
            set
            {
                if (!value.Equals(default(Guid)))
                {
                    taxRatesDatabaseId = value;
                }
            }
        }

        /// <summary>
        /// The "as" cast yields null when the resolved database is not a LocalDatabase. Validate
        /// then reports "Taxrates database not set", and LoadCountryTaxRates fails inside its try.
        /// </summary>
        public LocalDatabase TaxRatesDatabase
        {
            get
            {
                if (taxRatesDatabaseId.Equals(default(Guid)))
                {
                    return null;
                }

                // If external event add, return that object
                if (GetDatabaseSettings != null)
                {
                    return GetDatabaseSettings(taxRatesDatabaseId) as LocalDatabase;
                }

                // If collection of objects is imported, return that object
                return DatabasesCollection.GetItem(taxRatesDatabaseId) as LocalDatabase;
            }
            set
            {
                if (value == null)
                {
                    taxRatesDatabaseId = default(Guid);
                }
                else
                {
                    taxRatesDatabaseId = value.Id;
                }
            }
        }

        private Guid currencyDatabaseId;

        /// <summary>
        /// Guid.Empty is ignored in this setter. Assigning null to CurrencyDatabase is the way to
        /// clear it.
        /// </summary>
        public Guid CurrencyDatabaseId
        {
            get => currencyDatabaseId;
            set
            {
                if (!value.Equals(default(Guid)))
                {
                    currencyDatabaseId = value;
                }
            }
        }

        /// <summary>
        /// The currency lookup is optional. When this resolves to null, because no id is set or the
        /// object is not a Dictionary, ExecuteMulti skips the currency check entirely.
        /// </summary>
        public Dictionary CurrencyDatabase
        {
            get
            {
                if (currencyDatabaseId.Equals(default(Guid)))
                {
                    return null;
                }

                // If external event add, return that object
                if (GetDatabaseSettings != null)
                {
                    return GetDatabaseSettings(currencyDatabaseId) as Dictionary;
                }

                // If collection of objects is imported, return that object
                return DatabasesCollection.GetItem(currencyDatabaseId) as Dictionary;
            }
            set
            {
                if (value == null)
                {
                    currencyDatabaseId = default(Guid);
                }
                else
                {
                    currencyDatabaseId = value.Id;
                }
            }
        }

        /// <summary>
        /// When false, a parsed total of exactly 0 fails the rule. The later checks still run and
        /// may overwrite the error text.
        /// </summary>
        public bool AllowZeroTotal { get; set; }

        /// <summary>
        /// This is the value CheckValidTaxrate returns when a pair has only one non-zero amount, or
        /// when no country rate fits it. Setting it to true reports such pairs as valid while still
        /// rewriting their rate field.
        /// </summary>
        public bool AllowInvalidTaxRates { get; set; }

        public bool ConfirmOnSingleAmount { get; set; }

        /// <summary>
        /// A value of 0 or less disables the check. For example, with 1000, a total of 1250.00
        /// clears IsValidationConfirmedInitial on the total field in an ExecutingAssembly.AwesomeAI
        /// run, while 999.99 does not.
        /// </summary>
        public decimal ConfirmOnTotal { get; set; }

        /// <summary>
        /// When true, ExecuteMulti skips the subtotal-versus-total check. It writes the computed
        /// net sum and tax sum into SubTotal and TaxTotal instead.
        /// </summary>
        public bool OverrideSubTotals { get; set; }

        /// <summary>
        /// When true, the amounts locator may also run when net amounts are already non-zero, as
        /// long as net plus tax differs exactly from the total.
        /// </summary>
        public bool OverrideAmounts { get; set; }

        public List<IValidationRuleField> Fields { get; set; }

        #endregion

        #region Standard methods

        /// <summary>
        /// Execution of Validation rule towards a single extraction result
        /// </summary>
        /// <param name="validationSettings">The settings used while executing the validation rules</param>
        /// <param name="doc">The identified document type on which the rule is being executed</param>
        /// <param name="field">The result of the extraction field</param>
        /// <param name="currAlternative">Alternative that is being tested in Awesome AI</param>
        /// <param name="subField">Additional result field</param>
        /// <param name="docProcess">The DocumentProcess used to start this run</param>
        /// <param name="progress">Progress reporter</param>
        /// <returns>Always a valid result</returns>
        public override IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field,
            IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess,
            IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null)
        {
            // The single-result path always passes. All invoice checks run in ExecuteMulti,
            // because they need several extraction results at once.
            return new ValidationRuleResult(true);
        }

        public IValidationRuleResult ExecuteMulti(WorkflowDocument doc, List<IExtractionResult> results, IDocumentProcess docProcess, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null, int alternativeIndex = 0)
        {
            // One result object is shared by every check. A failing check sets IsValidAll to false
            // and overwrites ErrDescription, so the reported text is the one from the last check
            // that failed.
            ValidationRuleResult resVal = new ValidationRuleResult(true);

            // Send feedback to the progresspanel
            progress.Report(new ProgressMessage("Executing invoice Validation rule: " + Name, processId,
                global::CECommon.Structures.ProgressTypes.ProgressType_ProcessValidation_Description));

            // validationSettings must be a ValidationSettings instance. This line and the two
            // lookups below run before the try, so their exceptions reach the caller instead of
            // becoming a failed result. The Where is lazy and is re-enumerated by every
            // GetFieldResult call.
            var valFields = ((ValidationSettings)validationSettings).DocumentValFields
                .Where(p => p.ValidationRuleId == Id || p.ValidationRuleId2 == Id);

            // The throw expression is reached only when a name is configured and no result matches
            // it, ignoring case.
            var fldOverride = string.IsNullOrWhiteSpace(FieldOverride)
                ? null
                : results.FirstOrDefault(p => p.ExtractionField.Name.Equals(FieldOverride, StringComparison.InvariantCultureIgnoreCase))
                ?? throw new Exception($"Override field '{FieldOverride}' does not exist in this document");

            var fldCountry = string.IsNullOrWhiteSpace(FieldCountry)
                ? null
                : results.FirstOrDefault(p => p.ExtractionField.Name.Equals(FieldCountry, StringComparison.InvariantCultureIgnoreCase))
                ?? throw new Exception($"Country field '{FieldCountry}' does not exist in this document");

            // Exceptions not caught by the inner try end up here. This includes missing tax rates,
            // because LoadCountryTaxRates rethrows, as well as failures while loading fields.
            try
            {
                #region Load fields

                // GetFieldResult returns null when this rule field has no mapped validation field.
                // Otherwise it runs the result's value through the amount formatter in place, so
                // the formatted text stays on the shared result.
                IExtractionResult fNetAmount0 = GetFieldResult(valFields, results, Fields[1].Id);
                IExtractionResult fNetAmount1 = GetFieldResult(valFields, results, Fields[2].Id);
                IExtractionResult fNetAmount2 = GetFieldResult(valFields, results, Fields[3].Id);
                IExtractionResult fNetAmount3 = GetFieldResult(valFields, results, Fields[4].Id);
                IExtractionResult fNetAmount4 = GetFieldResult(valFields, results, Fields[5].Id);
                IExtractionResult fTaxAmount1 = GetFieldResult(valFields, results, Fields[6].Id);
                IExtractionResult fTaxAmount2 = GetFieldResult(valFields, results, Fields[7].Id);
                IExtractionResult fTaxAmount3 = GetFieldResult(valFields, results, Fields[8].Id);
                IExtractionResult fTaxAmount4 = GetFieldResult(valFields, results, Fields[9].Id);
                IExtractionResult fTaxRate1 = GetFieldResult(valFields, results, Fields[10].Id);
                IExtractionResult fTaxRate2 = GetFieldResult(valFields, results, Fields[11].Id);
                IExtractionResult fTaxRate3 = GetFieldResult(valFields, results, Fields[12].Id);
                IExtractionResult fTaxRate4 = GetFieldResult(valFields, results, Fields[13].Id);
                IExtractionResult fSubTotal = GetFieldResult(valFields, results, Fields[14].Id);
                IExtractionResult fTaxTotal = GetFieldResult(valFields, results, Fields[15].Id);
                IExtractionResult fTotal = GetFieldResult(valFields, results, Fields[16].Id);
                IExtractionResult fCost1 = GetFieldResult(valFields, results, Fields[17].Id);
                IExtractionResult fCost2 = GetFieldResult(valFields, results, Fields[18].Id);
                IExtractionResult fDisc = GetFieldResult(valFields, results, Fields[19].Id);
                // The currency goes through GetMappedField, so its text is not passed through the
                // amount formatter.
                IExtractionResult fCurrency = GetMappedField(valFields, results, Fields[0].Id);

                // Get rid of the minus sign when used in the value.
                // Instead leave the minus sign in front of the amount
                // Some invoices are build-up this way
                fNetAmount0.Value = fNetAmount0.Value.Replace("-", "");
                // Amounts are compared as magnitudes from here on, because ConvertToDecimal would
                // otherwise keep the sign. NetAmount3/4 and TaxAmount3/4 are null-checked first,
                // while the other results are expected to be mapped. TaxTotal and Currency are
                // left as they are.
                fNetAmount1.Value = fNetAmount1.Value.Replace("-", "");
                fNetAmount2.Value = fNetAmount2.Value.Replace("-", "");
                if(fNetAmount3 != null) fNetAmount3.Value = fNetAmount3.Value.Replace("-", "");
                if (fNetAmount4 != null) fNetAmount4.Value = fNetAmount4.Value.Replace("-", "");
                fTaxAmount1.Value = fTaxAmount1.Value.Replace("-", "");
                fTaxAmount2.Value = fTaxAmount2.Value.Replace("-", "");
                if (fTaxAmount3 != null) fTaxAmount3.Value = fTaxAmount3.Value.Replace("-", "");
                if (fTaxAmount4 != null) fTaxAmount4.Value = fTaxAmount4.Value.Replace("-", "");
                fSubTotal.Value = fSubTotal.Value.Replace("-", "");
                fTotal.Value = fTotal.Value.Replace("-", "");
                fCost1.Value = fCost1.Value.Replace("-", "");
                fCost2.Value = fCost2.Value.Replace("-", "");
                fDisc.Value = fDisc.Value.Replace("-", "");

                // Initiate the country TaxRates values and also insert 0% tax
                var taxRates = LoadCountryTaxRates(fldCountry);
                // Index 0 becomes 0%, so the country's own rates start at index 1. For example,
                // country rates [21, 9] become [0, 21, 9]. Pair 1 then uses taxRates[1], and
                // CheckValidTaxrate starts its loop at 1.
                taxRates.Insert(0, 0);

                #endregion

                try
                {
                    #region Fill in unknown values based on current values and known taxrates

                    // The total is parsed once here. Every comparison below uses this value, and
                    // nothing in this method changes fTotal's value afterwards.
                    var total = ConvertToDecimal(fTotal);

                    // NetAmount1/TaxAmount1 and NetAmount2/TaxAmount2 filled in?
                    // Pair 1 takes the country's first tax rate and pair 2 its second; a rate the
                    // country does not have is 0.
                    decimal taxRate1 = taxRates.Count > 1 ? taxRates[1] / 100 : 0;
                    decimal taxRate2 = taxRates.Count > 2 ? taxRates[2] / 100 : 0;
                    // The taxRate1 != 0 test also prevents a DivideByZeroException when the
                    // country has no first rate.
                    if (fNetAmount1.TrainingState == TrainingStates.Unknwon && taxRate1 != 0)
                    {
                        // A net amount that was not found is derived from its tax amount at the
                        // pair's rate. For example, a tax amount of 19.00 at 19% gives 19.00 / 0.19
                        // = 100.00. This runs before the tax fill-in, so when both fields of a pair
                        // are unknown, both end up as 0.00.
                        fNetAmount1.Value = (ConvertToDecimal(fTaxAmount1) / taxRate1).ToString("0.00");
                    }

                    // This is the same derivation for pair 2, guarded against a missing second
                    // rate in the same way.
                    if (fNetAmount2.TrainingState == TrainingStates.Unknwon && taxRate2 != 0)
                    {
                        fNetAmount2.Value = (ConvertToDecimal(fTaxAmount2) / taxRate2).ToString("0.00");
                    }

                    if (fTaxAmount1.TrainingState == TrainingStates.Unknwon)
                    {
                        // This is the reverse step: a missing tax amount is computed from the net
                        // amount, for example 100.00 * 0.07 = 7.00 at 7%.
                        fTaxAmount1.Value = (ConvertToDecimal(fNetAmount1) * taxRate1).ToString("0.00");
                    }   

                    // When the country has no second rate, taxRate2 is 0, so an unknown TaxAmount2
                    // becomes 0.00.
                    if (fTaxAmount2.TrainingState == TrainingStates.Unknwon)
                    {
                        fTaxAmount2.Value = (ConvertToDecimal(fNetAmount2) * taxRate2).ToString("0.00");
                    }

                    // Only NetAmount1 and TaxAmount1?
                    if (ConvertToDecimal(fNetAmount1) + ConvertToDecimal(fTaxAmount1) < total + Tolerance &&
                        ConvertToDecimal(fNetAmount1) + ConvertToDecimal(fTaxAmount1) > total - Tolerance)
                    {
                        // If pair 1 alone accounts for the total, the other amounts are treated as
                        // absent and set to 0.00, unless the user entered them manually. For
                        // example, a total of 119.00 with net 100.00 and tax 19.00 gives 119.00,
                        // which lies within 119.00 ± 0.01. NetAmount3 and NetAmount4 are left
                        // untouched.
                        if (fNetAmount0.TrainingState != TrainingStates.Manual)
                        {
                            fNetAmount0.Value = "0.00";
                        }

                        if (fNetAmount2.TrainingState != TrainingStates.Manual)
                        {
                            fNetAmount2.Value = "0.00";
                        }

                        if (fTaxAmount2.TrainingState != TrainingStates.Manual)
                        {
                            fTaxAmount2.Value = "0.00";
                        }
                    }

                    // Only NetAmount2 and TaxAmount2?
                    if (ConvertToDecimal(fNetAmount2) + ConvertToDecimal(fTaxAmount2) < total + Tolerance &&
                        ConvertToDecimal(fNetAmount2) + ConvertToDecimal(fTaxAmount2) > total - Tolerance)
                    {
                        // The mirror case for pair 2 runs regardless of the outcome above. If both
                        // pairs individually matched the total, both blocks would zero each
                        // other's pair except where a value was entered manually.
                        if (fNetAmount0.TrainingState != TrainingStates.Manual)
                        {
                            fNetAmount0.Value = "0.00";
                        }

                        if (fNetAmount1.TrainingState != TrainingStates.Manual)
                        {
                            fNetAmount1.Value = "0.00";
                        }

                        if (fTaxAmount1.TrainingState != TrainingStates.Manual)
                        {
                            fTaxAmount1.Value = "0.00";
                        }
                    }

                    // Both taxed amounts?
                    if (ConvertToDecimal(fNetAmount1) + ConvertToDecimal(fTaxAmount1) +
                        ConvertToDecimal(fNetAmount2) + ConvertToDecimal(fTaxAmount2) < total + Tolerance &&
                        ConvertToDecimal(fNetAmount1) + ConvertToDecimal(fTaxAmount1) +
                        ConvertToDecimal(fNetAmount2) + ConvertToDecimal(fTaxAmount2) > total - Tolerance &&
                        fNetAmount0.TrainingState != TrainingStates.Manual)
                    {
                        // When the two taxed pairs together make up the total, only the untaxed
                        // NetAmount0 is cleared.
                        fNetAmount0.Value = "0.00";
                    }

                    #endregion

                    // Get calculated values
                    var amountTotal = ConvertToDecimal(fNetAmount0)
                                      + ConvertToDecimal(fNetAmount1)
                                      + ConvertToDecimal(fNetAmount2)
                                      + ConvertToDecimal(fNetAmount3)
                                      + ConvertToDecimal(fNetAmount4)
                                      + ConvertToDecimal(fCost1)
                                      + ConvertToDecimal(fCost2)
                                      - ConvertToDecimal(fDisc);
                    var taxTotal = ConvertToDecimal(fTaxAmount1)
                                      + ConvertToDecimal(fTaxAmount2)
                                      + ConvertToDecimal(fTaxAmount3)
                                      + ConvertToDecimal(fTaxAmount4);
                    // subTotal is the extracted SubTotal plus the computed tax sum, not the
                    // TaxTotal field. For example, SubTotal 100.00 with tax amounts 7.00 and 9.00
                    // gives 116.00. This value feeds both the locator condition and the subtotal
                    // check below.
                    var subTotal = ConvertToDecimal(fSubTotal) + taxTotal;

                    // This does not stop processing. A later failing check replaces this message
                    // but keeps IsValidAll false.
                    if (!AllowZeroTotal && total == 0)
                    {
                        resVal.ErrDescription = "Total amount cannot be 0";
                        resVal.IsValidAll = false;
                    }

                    // Only try if no amounts are trained
                    // Sometimes totals are not correct and by finding the other amounts it could causing unexpected failures of the validation
                    // By setting the overrideamounts this validation will also run is some are trained
                    if ((ConvertToDecimal(fNetAmount0) == 0 && ConvertToDecimal(fNetAmount1) == 0 &&
                         ConvertToDecimal(fNetAmount2) == 0 && ConvertToDecimal(fNetAmount3) == 0) || ((amountTotal + taxTotal != total) && OverrideAmounts))
                    {
                        // The search runs when net amounts 0-3 are all zero, or when
                        // OverrideAmounts is set and net plus tax differs from the total, compared
                        // exactly without tolerance. It is further limited to runs outside
                        // ExecutingAssembly.AwesomeAI and to a non-zero total that exactly equals
                        // SubTotal plus computed tax.
                        if (global::CECommon.Global.ExecutingAssembly != ExecutingAssembly.AwesomeAI &&
                            subTotal == total && total != 0)
                        {
                            // Create result item, which is used as a basis for the search
                            InvoiceLocatorResult result = new InvoiceLocatorResult();
                            // First() requires Total and SubTotal to each have at least one
                            // alternative. TaxTotal is seeded with the computed tax sum rather
                            // than the extracted field.
                            result.Total = fTotal.Alternatives.First();
                            result.SubTotal = fSubTotal.Alternatives.First();
                            result.TaxTotal = new Alternative {Value = taxTotal.ToString("0.00")};

                            // Find all possible amounts on the page (Skip NetAmount3 and NetAmount4 as these are more difficult to locate and error prone)
                            var allAmounts = LocatorAmounts.Execute(null, new List<WorkflowDocument>{doc}, processId,
                                progress, ct, false, ".*", docProcess, false);
                            // Minus signs are removed here as they were from the fields, so
                            // located values compare on the same terms. The candidates are then
                            // narrowed to amounts other than the total itself, on its page, whose
                            // line bottom is at most 0.15 below the total's bottom and whose top
                            // is at most 0.2 above its top. SearchAllAmounts receives these
                            // candidates, the rates, TaxTotal and SubTotal, and its findings are
                            // read back from result.
                            allAmounts.ForEach( p => p.Value = p.Value.Replace("-", ""));

                            // Find all amounts around the total on the same page
                            var totalAmounts = allAmounts.Where(p => p != result.Total &&
                                                                     p.PageIndex == result.Total.PageIndex &&
                                                                     p.Line.Bottom <= result.Total.Line.Bottom + 0.15 &&
                                                                     p.Line.Top >= result.Total.Line.Top - 0.2).ToList();

                            // Find the amounts but DO NOT include NetAmount3 and NetAmount4!
                            new InvoiceLocator(true).SearchAllAmounts(new List<WorkflowDocument> {doc }, result, taxRates,
                                ConvertToDecimal(fTaxTotal), ConvertToDecimal(fSubTotal), totalAmounts, 0, new List<IAlternative>());

                            // Calculate new sums
                            amountTotal = ConvertToDecimal(fNetAmount0)
                                          + ConvertToDecimal(fNetAmount1)
                                          + ConvertToDecimal(fNetAmount2)
                                          + ConvertToDecimal(fNetAmount3)
                                          + ConvertToDecimal(fNetAmount4)
                                          + ConvertToDecimal(fCost1)
                                          + ConvertToDecimal(fCost2)
                                          - ConvertToDecimal(fDisc);
                            taxTotal = ConvertToDecimal(fTaxAmount1)
                                          + ConvertToDecimal(fTaxAmount2)
                                          + ConvertToDecimal(fTaxAmount3)
                                          + ConvertToDecimal(fTaxAmount4);

                            // If all values are found, insert these new values
                            // There might be cost included!
                            if (result.TaxAmount1 != null)
                            {
                                // A located amount replaces all existing alternatives of the
                                // field, so it becomes that field's only alternative. Only
                                // TaxAmount1-3 and NetAmount0-3 are taken over from result.
                                fTaxAmount1.Alternatives.Clear();
                                fTaxAmount1.Alternatives.Add(result.TaxAmount1);
                            }

                            if (result.TaxAmount2 != null)
                            {
                                fTaxAmount2.Alternatives.Clear();
                                fTaxAmount2.Alternatives.Add(result.TaxAmount2);
                            }

                            if (result.TaxAmount3 != null)
                            {
                                fTaxAmount3.Alternatives.Clear();
                                fTaxAmount3.Alternatives.Add(result.TaxAmount3);
                            }

                            // The net amounts are visited from 3 down to 0, and only the
                            // highest-numbered one found gets IsValidationConfirmed = false. For
                            // example, if NetAmount1 and NetAmount0 were located, NetAmount1 is
                            // flagged and NetAmount0 keeps its state.
                            bool validate = false;

                            if (result.NetAmount3 != null)
                            {
                                fNetAmount3.Alternatives.Clear();
                                fNetAmount3.Alternatives.Add(result.NetAmount3);
                                fNetAmount3.IsValidationConfirmed = false; // Always confirm FourthNetAmount
                                validate = true;
                            }

                            if (result.NetAmount2 != null)
                            {
                                fNetAmount2.Alternatives.Clear();
                                fNetAmount2.Alternatives.Add(result.NetAmount2);
                                if (!validate) fNetAmount2.IsValidationConfirmed = false; // Always confirm ThirdNetAmount but not if it is first found
                                validate = true;
                            }

                            if (result.NetAmount1 != null)
                            {
                                fNetAmount1.Alternatives.Clear();
                                fNetAmount1.Alternatives.Add(result.NetAmount1);
                                if (!validate) fNetAmount1.IsValidationConfirmed = false; // Always confirm SecondNetAmount but not if it is first found
                                validate = true;
                            }

                            if (result.NetAmount0 != null)
                            {
                                fNetAmount0.Alternatives.Clear();
                                fNetAmount0.Alternatives.Add(result.NetAmount0);
                                if (!validate) fNetAmount0.IsValidationConfirmed = false; // Always confirm FirstNetAmount but not if it is first found
                                validate = true;
                            }
                        }
                    }

                    // Check the correct taxration of the alternatives
                    if (!CheckValidTaxrate(fNetAmount1, fTaxAmount1, fTaxRate1, taxRates))
                    {
                        // Each pair is checked independently, and its rate field may be rewritten
                        // along the way. If pairs 1 and 3 both fail, the message refers to pair 3,
                        // because it is written last.
                        resVal.ErrDescription = "Net and tax amount 1 do not match a valid tax rate";
                        resVal.IsValidAll = false;
                    }

                    if (!CheckValidTaxrate(fNetAmount2, fTaxAmount2, fTaxRate2, taxRates))
                    {
                        resVal.ErrDescription = "Net and tax amount 2 do not match a valid tax rate";
                        resVal.IsValidAll = false;
                    }

                    // Unmapped pairs pass null results, which ConvertToDecimal reads as 0. Two
                    // zeros pass the check.
                    if (!CheckValidTaxrate(fNetAmount3, fTaxAmount3, fTaxRate3, taxRates))
                    {
                        resVal.ErrDescription = "Net and tax amount 3 do not match a valid tax rate";
                        resVal.IsValidAll = false;
                    }

                    if (!CheckValidTaxrate(fNetAmount4, fTaxAmount4, fTaxRate4, taxRates))
                    {
                        resVal.ErrDescription = "Net and tax amount 4 do not match a valid tax rate";
                        resVal.IsValidAll = false;
                    }

                    // Calculate subtotal and total of all amounts
                    amountTotal = ConvertToDecimal(fNetAmount0)
                                  + ConvertToDecimal(fNetAmount1)
                                  + ConvertToDecimal(fNetAmount2)
                                  + ConvertToDecimal(fNetAmount3)
                                  + ConvertToDecimal(fNetAmount4)
                                  + ConvertToDecimal(fCost1)
                                  + ConvertToDecimal(fCost2)
                                  - ConvertToDecimal(fDisc);
                    // The sums are recomputed after the tax rate checks, so they use the final
                    // field values, including any amounts the locator inserted.
                    taxTotal = ConvertToDecimal(fTaxAmount1)
                                  + ConvertToDecimal(fTaxAmount2)
                                  + ConvertToDecimal(fTaxAmount3)
                                  + ConvertToDecimal(fTaxAmount4);
                    // Both sides are rounded to 2 decimals (Math.Round rounds midpoints to even by
                    // default), and then the tolerance is applied with strict comparisons. For
                    // example, 100.00 + 19.00 = 119.00 against a total of 119.01 is not less than
                    // 119.01 - 0.01, so it passes. A difference exactly equal to the tolerance is
                    // accepted.
                    decimal calculatedTotal = Math.Round(amountTotal + taxTotal, 2);
                    decimal roundedTotal = Math.Round(total, 2);

                    // Check if the total matches with the sum of the amount fields only
                    if (calculatedTotal < roundedTotal - Tolerance || calculatedTotal > roundedTotal + Tolerance)
                    {
                        resVal.ErrDescription = $"Total amount ({roundedTotal:0.00}) does not match the expected amount ({calculatedTotal:0.00}) including costs";
                        resVal.IsValidAll = false;
                    }

                    // Check subtotal with net and taxamounts when not overwritten
                    if (!OverrideSubTotals)
                    {
                        // The variable named discount holds costs minus discount. For example,
                        // Cost1 5.00 and Discount 2.00 give 3.00.
                        var discount = ConvertToDecimal(fCost1) + ConvertToDecimal(fCost2) - ConvertToDecimal(fDisc);

                        // An error is raised only when the total misses subTotal both with and
                        // without this cost adjustment. For example, subTotal 119.00 with Cost1
                        // 5.00 accepts a total of 124.00 through the first test and a total of
                        // 119.00 through the second.
                        if (subTotal + discount < total - Tolerance || subTotal + discount > total + Tolerance)
                        {
                            if (subTotal < total - Tolerance || subTotal > total + Tolerance)
                            {
                                // The "with or without cost" wording appears only when the cost
                                // adjustment is positive.
                                resVal.ErrDescription = $"Total amount ({total:0.00}) does not match the sum of the subtotals {(discount > 0 ? "with or without cost" : "")} ({subTotal:0.00})";
                                resVal.IsValidAll = false;
                            }
                        }
                    }
                    else // Fill the subtotals with the calculated values
                    {
                        // The written SubTotal is the full net sum including costs minus discount,
                        // and TaxTotal is the sum of the four tax amounts.
                        fSubTotal.Value = amountTotal.ToString("0.00");
                        fTaxTotal.Value = taxTotal.ToString("0.00");
                    }

                    #region Correct currencies

                    // CurrencyDatabase is resolved again on each access here, and LoadDataList
                    // runs on every execution of the rule. The currency text matches a record when
                    // it equals that record's Key, KeySearch or ReplaceValue, ignoring case, and
                    // the first match wins.
                    if (CurrencyDatabase != null)
                    {
                        CurrencyDatabase.LoadDataList();
                        
                        var chkCurrency = CurrencyDatabase.DictionaryDataList.FirstOrDefault(p =>
                            p.Key.Equals(fCurrency.Value, StringComparison.InvariantCultureIgnoreCase) ||
                            p.KeySearch.Equals(fCurrency.Value, StringComparison.InvariantCultureIgnoreCase) ||
                            p.ReplaceValue.Equals(fCurrency.Value, StringComparison.InvariantCultureIgnoreCase));

                        if (chkCurrency != null)
                        {
                            // A match is normalised to the record's ReplaceValue on the first
                            // alternative. Validate requires a dictionary with replace values for
                            // this reason.
                            fCurrency.Alternatives.First().Value = chkCurrency.ReplaceValue;
                        }
                        else
                        {
                            resVal.ErrDescription = "Currency is not a valid";
                            resVal.IsValidAll = false;
                        }
                    }

                    #endregion Correct currency

                    #region Update values and validation result to the field(s)

                    // Each call uses the default arguments, so the current text is only
                    // reformatted, and a blank value becomes "0" first. Null results are skipped.
                    // Currency is not reformatted.
                    UpdateFieldValue(fNetAmount0);
                    UpdateFieldValue(fNetAmount1);
                    UpdateFieldValue(fNetAmount2);
                    UpdateFieldValue(fNetAmount3);
                    UpdateFieldValue(fNetAmount4);
                    UpdateFieldValue(fTaxAmount1);
                    UpdateFieldValue(fTaxAmount2);
                    UpdateFieldValue(fTaxAmount3);
                    UpdateFieldValue(fTaxAmount4);
                    UpdateFieldValue(fTaxRate1);
                    UpdateFieldValue(fTaxRate2);
                    UpdateFieldValue(fTaxRate3);
                    UpdateFieldValue(fTaxRate4);
                    UpdateFieldValue(fCost1);
                    UpdateFieldValue(fCost2);
                    UpdateFieldValue(fDisc);
                    // The subtotals keep their values: extracted, or calculated above when
                    // OverrideSubTotals is set.
                    UpdateFieldValue(fSubTotal);
                    UpdateFieldValue(fTaxTotal);
                    UpdateFieldValue(fTotal);

                    #endregion
                }
                catch (Exception ex)
                {
                    // Any error in the calculation becomes a failed result prefixed with "Error:".
                    // Unlike the outer catch, execution continues with the override check and the
                    // per-field updates.
                    resVal.ErrDescription = $"Error: {ex.Message}";
                    resVal.IsValidAll = false;
                }

                // Check for override
                if (fldOverride != null && !string.IsNullOrWhiteSpace(fldOverride.Value) && !fldOverride.Value.Equals("0") && !fldOverride.Value.Equals("false", StringComparison.InvariantCultureIgnoreCase) && !fldOverride.Value.Equals("F"))
                {
                    // The verdict is forced to valid, but ErrDescription is kept, so fields can be
                    // marked valid and still carry an error text. "F" is matched case-sensitively,
                    // so "f" counts as an override, while "False" does not.
                    resVal.IsValidAll = true;
                }

                // Update field result
                UpdateFieldIsValid(fNetAmount0, resVal);
                UpdateFieldIsValid(fNetAmount1, resVal);
                UpdateFieldIsValid(fNetAmount2, resVal);
                UpdateFieldIsValid(fNetAmount3, resVal);
                UpdateFieldIsValid(fNetAmount4, resVal);
                UpdateFieldIsValid(fTaxAmount1, resVal);
                UpdateFieldIsValid(fTaxAmount2, resVal);
                UpdateFieldIsValid(fTaxAmount3, resVal);
                UpdateFieldIsValid(fTaxAmount4, resVal);
                UpdateFieldIsValid(fTaxRate1, resVal);
                UpdateFieldIsValid(fTaxRate2, resVal);
                UpdateFieldIsValid(fTaxRate3, resVal);
                UpdateFieldIsValid(fTaxRate4, resVal);
                UpdateFieldIsValid(fCost1, resVal);
                UpdateFieldIsValid(fCost2, resVal);
                UpdateFieldIsValid(fDisc, resVal);
                UpdateFieldIsValid(fSubTotal, resVal);
                UpdateFieldIsValid(fTaxTotal, resVal);
                UpdateFieldIsValid(fTotal, resVal);
                UpdateFieldIsValid(fCurrency, resVal);

                #region Define if an alternative is 'Confirmed'

                // This block only applies to the ExecutingAssembly.AwesomeAI run and only clears
                // flags. It never sets a field to confirmed.
                if (global::CECommon.Global.ExecutingAssembly == ExecutingAssembly.AwesomeAI)
                {
                    // Set training state of field into 'Confirmed' to see interruptions during validation rules.
                    // So the solutionexpert can see the process stops to get confirmation and should be retraining this result field
                    // Only do this if this field has not yet been 'Confirmed' manually or during validation
                    //
                    // But also only when the individual result alternative is not initially 'Confirmed' by last template processing

                    // Mark these results in a certain way so the Awesome AI knows the way they should be shown 
                    if (fTotal != null && fTotal.IsValidationConfirmUntrained)
                    {
                        // The null-conditional also covers a field without alternatives. In that
                        // case TrainingInitialTemplate is treated as missing, and the flag is
                        // cleared.
                        if (fTotal.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTotal.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fSubTotal != null && fSubTotal.IsValidationConfirmUntrained)
                    {
                        if (fSubTotal.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fSubTotal.IsValidationConfirmedInitial = false;
                        }
                    }

                    // The "== true" comparison folds the null check into one test, matching the
                    // explicit null checks used for the other fields.
                    if (fCurrency?.IsValidationConfirmUntrained == true)
                    {
                        if (fCurrency.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fCurrency.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fNetAmount0 != null && fNetAmount0.IsValidationConfirmUntrained)
                    {
                        if (fNetAmount0.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fNetAmount0.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fNetAmount1 != null && fNetAmount1.IsValidationConfirmUntrained)
                    {
                        if (fNetAmount1.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fNetAmount1.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fNetAmount2 != null && fNetAmount2.IsValidationConfirmUntrained)
                    {
                        if (fNetAmount2.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fNetAmount2.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fNetAmount3 != null && fNetAmount3.IsValidationConfirmUntrained)
                    {
                        if (fNetAmount3.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fNetAmount3.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fNetAmount4 != null && fNetAmount4.IsValidationConfirmUntrained)
                    {
                        if (fNetAmount4.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fNetAmount4.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxAmount1 != null && fTaxAmount1.IsValidationConfirmUntrained)
                    {
                        if (fTaxAmount1.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxAmount1.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxAmount2 != null && fTaxAmount2.IsValidationConfirmUntrained)
                    {
                        if (fTaxAmount2.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxAmount2.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxAmount3 != null && fTaxAmount3.IsValidationConfirmUntrained)
                    {
                        if (fTaxAmount3.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxAmount3.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxAmount4 != null && fTaxAmount4.IsValidationConfirmUntrained)
                    {
                        if (fTaxAmount4.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxAmount4.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxRate1 != null && fTaxRate1.IsValidationConfirmUntrained)
                    {
                        if (fTaxRate1.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxRate1.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxRate2 != null && fTaxRate2.IsValidationConfirmUntrained)
                    {
                        if (fTaxRate2.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxRate2.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxRate3 != null && fTaxRate3.IsValidationConfirmUntrained)
                    {
                        if (fTaxRate3.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxRate3.IsValidationConfirmedInitial = false;
                        }
                    }

                    if (fTaxRate4 != null && fTaxRate4.IsValidationConfirmUntrained)
                    {
                        if (fTaxRate4.Alternatives.FirstOrDefault()?.TrainingInitialTemplate == null)
                        {
                            fTaxRate4.IsValidationConfirmedInitial = false;
                        }
                    }

                    // This is independent of IsValidationConfirmUntrained. The total was stripped
                    // of its minus sign earlier, so a large credit total is compared by magnitude.
                    if (ConfirmOnTotal > 0 && ConvertToDecimal(fTotal) >= ConfirmOnTotal)
                    {
                        fTotal.IsValidationConfirmedInitial = false;
                    }
                }

                #endregion Define if alternative is 'Confirmed'
            }
            catch (Exception e)
            {
                // In this path the per-field validity updates are skipped, so the fields keep
                // whatever state their alternatives already had. Only the returned result carries
                // the message, without the "Error:" prefix.
                resVal.ErrDescription = e.Message;

                // Ignore errors when fileld is overwritten
                if (fldOverride != null && !string.IsNullOrWhiteSpace(fldOverride.Value) && !fldOverride.Value.Equals("0") && !fldOverride.Value.Equals("false", StringComparison.InvariantCultureIgnoreCase) && !fldOverride.Value.Equals("F"))
                {
                    resVal.IsValidAll = true;
                }
                else
                {
                    resVal.IsValidAll = false;
                }
            }

            return resVal;
        }

        private void CheckAmountsPrevented(InvoiceLocatorResult result, List<decimal> taxRates)
        {
        }

        /// <summary>
        /// Validates one net/tax pair against the country rates, which are in percent, and may
        /// rewrite the rate field to the rate that fits. Both amounts zero means the pair is absent
        /// and valid. Exactly one zero sets the rate to "0" and returns AllowInvalidTaxRates.
        /// Otherwise the first rate whose computed tax lies within Tolerance of the tax amount is
        /// accepted.
        /// </summary>
        private bool CheckValidTaxrate(IExtractionResult resAmount, IExtractionResult resTaxAmount, IExtractionResult resTaxRate, List<decimal> taxRates)
        {
            decimal amount = ConvertToDecimal(resAmount);
            decimal taxAmount = ConvertToDecimal(resTaxAmount);
            decimal taxRate = ConvertToDecimal(resTaxRate);

            if (amount == 0 && taxAmount == 0)
            {
                // Clearing the alternatives leaves no rate on an absent pair. The null-conditional
                // covers an unmapped rate field.
                resTaxRate?.Alternatives.Clear();
                return true;
            }
            else if (amount == 0 || taxAmount == 0)
            {
                // With only one of the two amounts present, no rate can be derived, so the rate
                // text is set to 0.
                resTaxRate.Value = "0";
                return AllowInvalidTaxRates;
            }

            // Check if the amounts fit the expected taxratios
            for (int i = 1; i < taxRates.Count; i++)
            {
                // The tolerance applies to the tax amount, not to the rate. For example, net
                // 1000.00 at 9% gives 90.00, so a tax amount of 90.005 matches because it lies
                // within 90.00 ± 0.01.
                if (amount * taxRates[i] / 100 >= taxAmount - Tolerance &&
                    amount * taxRates[i] / 100 <= taxAmount + Tolerance)
                {
                    // When the matched rate differs from the extracted one, the rate field is
                    // replaced by a single alternative holding the matched rate, written with two
                    // decimals and a dot as separator.
                    if (taxRate != taxRates[i])
                    {
                        // The comparison is numeric. An extracted "21" equals the matched 21 and
                        // is left alone, while "0.21" differs and is replaced by "21.00".
                        resTaxRate.Alternatives.Clear();
                        resTaxRate.Alternatives.Add(new Alternative
                        {
                            Value = taxRates[i].ToString("0.00").Replace(",", ".")
                        });
                    }

                    return true;
                }
            }

            // When no country rate fits, the actual rate is written back for display. For example,
            // net 100.00 with tax 20.00 gives 20.00. The Replace handles cultures whose ToString
            // uses a comma as the decimal separator.
            resTaxRate.Value = Math.Round(taxAmount / amount * 100, 2).ToString("0.00").Replace(",", ".");

            return AllowInvalidTaxRates;
        }

        /// <summary>
        /// Each tax rate record uses Fields[0].SearchValue as the country key and Fields[1..4] as
        /// up to four rates. A rate is taken only when its SearchValue is non-blank, but its number
        /// is parsed from Key. Every failure is rethrown as one Exception that carries the country
        /// value, and ExecuteMulti's outer catch turns that into a failed result.
        /// </summary>
        private List<decimal> LoadCountryTaxRates(IExtractionResult countryField)
        {
            try
            {
                TaxRatesDatabase.LoadDataList();
                LocalDbData countryRecord = null;
                // Substring(0, 2) needs at least two characters, so a one-character country value
                // throws and is reported through the catch below. For example, "NL-1234" is looked
                // up as "NL".
                if (countryField != null && !string.IsNullOrWhiteSpace(countryField.Value))
                {
                    // Try to find the record in the database by the first two characters of the country field
                    countryRecord = TaxRatesDatabase.DataList.FirstOrDefault(p =>
                        p.Fields[0].SearchValue.Equals( countryField.Value.Substring(0,2), StringComparison.InvariantCultureIgnoreCase));
                }
                // If the country is not found, take the first record in the database
                if (countryRecord == null)
                {
                    // With an empty DataList this is null, and the Fields access below throws
                    // inside the try.
                    countryRecord = TaxRatesDatabase.DataList.FirstOrDefault();
                }

                var allTaxRates = new List<decimal>();

                // Add all forund taxrates to the list
                for (int i = 1; i <= 4; i++)
                {
                    if (!string.IsNullOrWhiteSpace(countryRecord.Fields[i].SearchValue))
                    {
                        // A comma is turned into a dot before invariant parsing. For example, a
                        // Key of "21,5" becomes 21.5.
                        allTaxRates.Add( decimal.Parse(countryRecord.Fields[i].Key.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                return allTaxRates;
            }
            catch (Exception e)
            {
                // The original exception is not kept as InnerException. Only its message is
                // carried over.
                throw new Exception("Error loading taxrates for countrycode '" + (countryField != null && !string.IsNullOrWhiteSpace(countryField.Value) ? countryField.Value : "") + "'. Message: " + e.Message);
            }
        }

        private IExtractionResult GetFieldResult(IEnumerable<ValidationField> valFields,
            List<IExtractionResult> results, Guid ruleFieldId)
        {
            // The first validation field linked through either id slot wins. valFields is already
            // limited to fields of this rule.
            var valField = valFields.FirstOrDefault(p => p.ValidationRuleFieldId == ruleFieldId || p.ValidationRuleFieldId2 == ruleFieldId);

            if(valField != null)
            {
                var testResult = results.FirstOrDefault(p =>
                    p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));
                // Formatter is resolved on each call, through the event or the collection, so a
                // formatter replaced between runs is picked up without reloading the rule.
                var formatter = Formatter ?? new FieldFormatterAmount();

                // Formatting writes back into the shared extraction result, so later rules and the
                // output see the formatted value.
                testResult.Value = formatter.FormatValue(testResult.Value);
                
                return testResult;
            }

            return null;
        }

        /// <summary>
        /// Looks up a field the same way as GetFieldResult but returns the result untouched. A
        /// missing mapping or a missing result name gives null.
        /// </summary>
        private IExtractionResult GetMappedField(IEnumerable<ValidationField> valFields, List<IExtractionResult> results, Guid ruleFieldId)
        {
            var valField = valFields.FirstOrDefault(p => p.ValidationRuleFieldId == ruleFieldId || p.ValidationRuleFieldId2 == ruleFieldId);

            if (valField != null)
            {
                return results.FirstOrDefault(p =>
                    p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));
            }

            return null;
        }

        /// <summary>
        /// With val 0 and forceOverride false, which is how ExecuteMulti calls it, the current text
        /// is only normalised by the formatter. A non-zero val or forceOverride writes val instead.
        /// </summary>
        private void UpdateFieldValue(IExtractionResult field, decimal val = 0, bool forceOverride = false)
        {
            if (field != null)
            {
                var formatter = Formatter ?? new FieldFormatterAmount();

                // Set to originally found or zero if not found or negative
                if (val == 0 && !forceOverride)
                {
                    if (string.IsNullOrWhiteSpace(field.Value))
                    {
                        field.Value = "0";
                    }
                    field.Value = formatter.FormatValue(field.Value);
                }
                else
                {
                    field.Value = formatter.FormatValue(val.ToString());
                }
            }
        }

        /// <summary>
        /// The shared verdict is written to the first alternative only, and IsValidationModified is
        /// reset there.
        /// </summary>
        private void UpdateFieldIsValid(IExtractionResult field,
            ValidationRuleResult resVal)
        {
            if (field != null)
            {
                field.Alternatives.First().IsValidationRuleValid = resVal.IsValidAll;
                field.Alternatives.First().ErrDescription = resVal.ErrDescription;
                field.Alternatives.First().IsValidationModified = false;
            }
        }

        /// <summary>
        /// Returns 0 for a null result, an empty filtered value or a lone separator. A comma is
        /// read as the decimal point. For example, "EUR 119,00" becomes "119,00", then "119.00",
        /// which parses to 119.00. A value containing both separators, such as "1.250,00", becomes
        /// "1.250.00", and decimal.Parse throws a FormatException.
        /// </summary>
        private decimal ConvertToDecimal(IExtractionResult res)
        {
            if (res == null)
            {
                return 0;
            }

            var allowedChars = "-01234567890.,";

            // Remove not allowed characters
            var chkVal = new string(res.Value.Where(c => allowedChars.Contains(c)).ToArray());

            // Only these cases are mapped to 0. Any other leftover, such as a lone "-", goes to
            // decimal.Parse.
            if (string.IsNullOrEmpty(chkVal) || chkVal.Equals(".") || chkVal.Equals(","))
            {
                return 0;
            }

            return decimal.Parse(chkVal.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Save the settings from the rule to xml
        /// </summary>
        /// <param name="xml">The main xmldocument</param>
        /// <returns>XmlElement with all settings</returns>
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            // Element names here must match the keys that LoadFromXml reads. Booleans are written
            // as "True" or "False" by ToString.
            XmlElement xnRule = base.SaveToXml(xml);

            // Add specific settings
            XmlElement xnTerm = xml.CreateElement("AllowZeroTotal");
            xnTerm.InnerText = AllowZeroTotal.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("FieldOverride");
            xnTerm.InnerText = FieldOverride;
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("FieldCountry");
            xnTerm.InnerText = FieldCountry;
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("FormatterId");
            // The ids are stored as Guid strings. Only the Guids are saved; the referenced objects
            // are resolved again after loading.
            xnTerm.InnerText = FormatterId.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("LocatorAmountsId");
            xnTerm.InnerText = LocatorAmountsId.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("TaxRatesDatabaseId");
            xnTerm.InnerText = TaxRatesDatabaseId.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("CurrencyDatabaseId");
            xnTerm.InnerText = CurrencyDatabaseId.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("Tolerance");
            // Tolerance and ConfirmOnTotal are written with decimal.ToString, which follows the
            // current culture.
            xnTerm.InnerText = Tolerance.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("OverrideSubTotals"); 
            xnTerm.InnerText = OverrideSubTotals.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("OverrideAmounts");
            xnTerm.InnerText = OverrideAmounts.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("ConfirmOnSingleAmount");
            xnTerm.InnerText = ConfirmOnSingleAmount.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("ConfirmOnTotal");
            xnTerm.InnerText = ConfirmOnTotal.ToString();
            xnRule.AppendChild(xnTerm);

            xnTerm = xml.CreateElement("AllowInvalidTaxRates");
            xnTerm.InnerText = AllowInvalidTaxRates.ToString();
            xnRule.AppendChild(xnTerm);

            return xnRule;
        }

        /// <summary>
        /// Load the settings from the rule from xml
        /// </summary>
        /// <param name="xnMain">Xmlnode which to read the settings from</param>
        /// <param name="optional">Flag indicating whether the loading of the settings is allowed to fail</param>
        /// <returns>This validation rule with all settings loaded</returns>
        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            // First load baseclass settings
            base.LoadFromXml(xnMain, optional);

            // Load all specific settings
            AllowZeroTotal = SettingsLoader.LoadBoolean(xnMain, "AllowZeroTotal", optional);
            // The tax, currency and locator id setters ignore Guid.Empty, so a load that yields an
            // empty id leaves the id assigned before. FormatterId has no such guard and takes the
            // loaded value.
            FormatterId = SettingsLoader.LoadGuid(xnMain, "FormatterId", optional);
            TaxRatesDatabaseId = SettingsLoader.LoadGuid(xnMain, "TaxRatesDatabaseId", optional);
            CurrencyDatabaseId = SettingsLoader.LoadGuid(xnMain, "CurrencyDatabaseId", optional);
            // The loaded value replaces the 0.01 default that the property initializer sets.
            Tolerance = SettingsLoader.LoadDecimal(xnMain, "Tolerance", optional);
            FieldOverride = SettingsLoader.LoadString(xnMain, "FieldOverride", optional);
            FieldCountry = SettingsLoader.LoadString(xnMain, "FieldCountry", optional);
            ConfirmOnSingleAmount = SettingsLoader.LoadBoolean(xnMain, "ConfirmOnSingleAmount", optional);
            OverrideSubTotals = SettingsLoader.LoadBoolean(xnMain, "OverrideSubTotals", optional);
            OverrideAmounts = SettingsLoader.LoadBoolean(xnMain, "OverrideAmounts", optional);
            ConfirmOnTotal = SettingsLoader.LoadDecimal(xnMain, "ConfirmOnTotal", optional);
            AllowInvalidTaxRates = SettingsLoader.LoadBoolean(xnMain, "AllowInvalidTaxRates", optional);
            LocatorAmountsId = SettingsLoader.LoadGuid(xnMain, "LocatorAmountsId", optional);

            return this;
        }

        #endregion

        #region Settings Objects interface Methods and Event

        /// <summary>
        /// Each property resolves its object through the event or the collection. A missing object,
        /// or one of the wrong type, shows up as "not set". The currency dictionary is optional but
        /// must use replace values, because ExecuteMulti writes its ReplaceValue into the field.
        /// </summary>
        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> results = new List<ValidateResult>();

            if (TaxRatesDatabase is null)
            {
                results.Add(new ValidateResult("Taxrates database not set"));
            }

            if (LocatorAmounts is null)
            {
                results.Add(new ValidateResult("Amounts locator not set"));
            }

            if (CurrencyDatabase != null && !CurrencyDatabase.IsReplaceValues)
            {
                results.Add(new ValidateResult("Currency dictionary must be a dictionary with replace values"));
            }

            return results;
        }

        /// <summary>
        /// Checks if the specified Guid matches the Id of a locator instance contained in this validationrule
        /// </summary>
        /// <param name="id">Unique ID to check</param>
        /// <returns>True if Guid id is contained in this validation rule</returns>
        public override bool HasLocatorId(Guid id)
        {
            // The base class is asked first, so locators referenced by inherited settings count as
            // well.
            if (base.HasLocatorId(id))
            {
                return true;
            }

            if (locatorAmountsId.Equals(id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replace a single instance of a locator object with another one
        /// </summary>
        /// <param name="oldId">Unique ID of the object to be replaced</param>
        /// <param name="newId">Unique ID of the object to be put in place</param>
        public override void ReplaceLocatorId(Guid oldId, Guid newId)
        {
            base.ReplaceLocatorId(oldId, newId);

            // The replacement goes through the property setter, so replacing with Guid.Empty keeps
            // the old id.
            if (locatorAmountsId.Equals(oldId))
            {
                LocatorAmountsId = newId;
            }
        }

        /// <summary>
        /// Checks if the specified Guid matches the Id of a formatter instance contained in this validationrule
        /// </summary>
        /// <param name="id">Unique ID to check</param>
        /// <returns>True if Guid id is contained in this validation rule</returns>
        public override bool HasFormatterId(Guid id)
        {
            // Only this rule's own formatter id is checked; the base class is not consulted here.
            if (FormatterId.Equals(id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replace a single instance of a formatter object with another one
        /// </summary>
        /// <param name="oldId">Unique ID of the object to be replaced</param>
        /// <param name="newId">Unique ID of the object to be put in place</param>
        public override void ReplaceFormatterId(Guid oldId, Guid newId)
        {
            // FormatterId has no empty-Guid guard, so replacing with Guid.Empty removes the
            // formatter and the default amount formatter is used.
            if (FormatterId.Equals(oldId))
            {
                FormatterId = newId;
            }
        }

        /// <summary>
        /// Checks if the specified Guid matches the Id of a database instance contained in this validationrule
        /// </summary>
        /// <param name="id">Unique ID to check</param>
        /// <returns>True if Guid id is contained in this validation rule</returns>
        public override bool HasDatabaseId(Guid id)
        {
            // Both database ids are compared, so either the tax rate database or the currency
            // dictionary counts as a reference.
            if (TaxRatesDatabaseId.Equals(id) || CurrencyDatabaseId.Equals(id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replace a single instance of a database object with another one
        /// </summary>
        /// <param name="oldId">Unique ID of the object to be replaced</param>
        /// <param name="newId">Unique ID of the object to be put in place</param>
        public override void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
            // The two checks are independent, so if both ids equal oldId, both are replaced. Both
            // setters ignore Guid.Empty.
            if (TaxRatesDatabaseId.Equals(oldId))
            {
                TaxRatesDatabaseId = newId;
            }
            if (CurrencyDatabaseId.Equals(oldId))
            {
                CurrencyDatabaseId = newId;
            }
        }

        #endregion
    }
}
