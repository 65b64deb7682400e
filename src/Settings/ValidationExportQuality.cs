/*
 * Names three quality levels, High, Normal and Low, valued zero to two in that order.
 */
using CEActFileConverter.Settings;

namespace CEActValidation.Settings
{
	public enum ValidationExportQuality
	{
		High,
		Normal,
		Low,
	}
}
