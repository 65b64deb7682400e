using System;

namespace CEActValidation.Settings.ValidationRules
{
    /// <summary>
    /// One value of a list rule: the value shown and the value stored
    /// </summary>
    [Serializable]
    public class ValidationListItem
    {
        public ValidationListItem(string value) : this(value, value)
        {
        }

        public ValidationListItem(string displayValue, string value)
        {
            DisplayValue = displayValue;
            Value = value;
        }

        public string DisplayValue { get; set; }
        public string Value { get; set; }
    }
}
