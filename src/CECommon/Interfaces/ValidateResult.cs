/*
 * Holds one finding of a configuration check: its text, its weight and optional fields that name
 * the object it concerns. Being [Serializable], it can be written whole by a binary formatter.
 */
using System;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// One message of a configuration check, with its weight and the object it is about
    /// </summary>
    [Serializable]
    public class ValidateResult
    {
        public enum Weights
        {
            Important,
            Medium,
            High,
            Critical
        }

        public enum ObjectTypes
        {
            None,
            FieldFormatter,
            ValidationRule
        }

        /// <summary>
        /// A result made with only a description gets Weights.Important, which is the first member
        /// of the enum and so its default value.
        /// </summary>
        public ValidateResult(string description) : this(description, Weights.Important)
        {
        }

        public ValidateResult(string description, Weights weight)
        {
            Description = description;
            Weight = weight;
        }

        public string Description { get; set; }
        public Weights Weight { get; set; }
        public Guid ObjectId { get; set; }
        public string ObjectTypeString { get; set; }
        public string ObjectName { get; set; }
        public ObjectTypes ObjectType { get; set; }

        /// <summary>
        /// Only Description is returned, so the weight and object fields never appear in the text.
        /// </summary>
        public override string ToString() => Description;
    }
}
