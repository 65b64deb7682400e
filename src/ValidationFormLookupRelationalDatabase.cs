/*
 * Adds no members; all database lookup behaviour comes from its base class.
 */
using System;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormLookupRelationalDatabase : ValidationFormLookupBaseDatabase
    {
       
    }
}
