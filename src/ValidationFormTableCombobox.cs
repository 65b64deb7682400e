/*
 * Adds no members; it differs from a text column only in its XML element name.
 */
using System;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormTableCombobox : ValidationFormTableTextbox
    {
   
    }
}
