/*
 * Two choices when several records match: require manual validation or take the first.
 */
using System.ComponentModel;

namespace CEActValidation.Settings.ValidationRules
{
	public enum MultiRecordHandling
	{
		[Description("Require manual validation")]
		RequireValidation,
		
		[Description("Use first matching record")]
		TakeFirst,
	}
}
