/*
 * Three close-batch choices: focus the No button, focus Yes, or show no dialog.
 */
namespace CEActValidation.Settings
{
	public enum CloseBatchDialogLogic
	{
		FocusNo,
		FocusYes,
		NoDialog
	}
}
