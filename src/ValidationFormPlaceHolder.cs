/*
 * Adds no members, so it saves, loads and validates exactly as ValidationFormLabel.
 */
using System;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormPlaceHolder: ValidationFormLabel
    {
    
    }
}
