/*
 * Defines a single action value, Script, as the only member.
 */
namespace CEActValidation.Settings
{
	public enum ValidationButtonActions
	{
		Script
	}
}
