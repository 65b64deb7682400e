/*
 * Lists three design field kinds, textbox, checkbox and combobox, valued zero to two.
 */
namespace CEActValidation.Settings
{
	public enum DesignFieldTypes
	{
		Textbox,
		Checkbox,
		Combobox,
	}
}
