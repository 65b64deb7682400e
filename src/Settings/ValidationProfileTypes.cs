/*
 * Distinguishes single and multiple document type validation, each labeled through a Description
 * attribute.
 */
using System;
using System.ComponentModel;

namespace CEActValidation.Settings
{
	public enum ValidationProfileTypes
	{
		[Description("Single document type validation")]
		Single,

		[Description("Multiple document type validation")]
		Multi
	}
}
