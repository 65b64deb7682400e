/*
 * Names eight day, month and year orderings, using two- or four-digit years.
 */
namespace CEActValidation.Settings.FieldFormatters
{
	public enum DateFormats
	{
		YYYY_MM_DD,
		YY_MM_DD,
		YYYY_DD_MM,
		YY_DD_MM,
		DD_MM_YY,
		DD_MM_YYYY,
		MM_DD_YYYY,
		MM_DD_YY
	}
}
