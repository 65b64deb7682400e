/*
 * Names four rules for picking one date among several candidates, each tagged with a Description
 * attribute that supplies its readable label.
 */
using System.ComponentModel;
using System.Linq;

namespace CEActValidation.Settings.FieldFormatters
{
	public enum AmbiguousDateLogic
	{
		[Description("First date in list")]
		FirstValidInList,

		[Description("Nearest date from today")]
		NearestValidFromToday,

		[Description("Nearest date in the past")]
		NearestValidDateInPast,

		[Description("Nearest date in the future")]
		NearestValidDateInFuture,
	}
}
