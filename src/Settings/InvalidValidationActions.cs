/*
 * Names two outcomes for a batch that fails validation, each with a Description label.
 */
using System.ComponentModel;

namespace CEActValidation.Settings
{
	public enum InvalidValidationActions
	{
		[Description("Send batch to validation module")]
		SendToValidationModule,

		[Description("Send batch to error flow")]
		SendToError
	}
}
