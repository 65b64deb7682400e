namespace CEActValidation
{
	/// <summary>
	/// Content (textbox text) vertical alignment
	/// </summary>
	public enum DesignFieldVerticalContentAlignment
	{
		Center,
		Top,
		Bottom
	}
}
