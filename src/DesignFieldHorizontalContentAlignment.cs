namespace CEActValidation
{
	/// <summary>
	/// Content (textbox text) horizontal alignment
	/// </summary>
	public enum DesignFieldHorizontalContentAlignment
	{
		Left,
		Center,
		Right
	}
}
