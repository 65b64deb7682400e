namespace CEActValidation
{
	/// <summary>
	/// Value for horizontal alignment
	/// </summary>
	public enum DesignFieldHorizontalAlignment
	{
		Left,
		Center,
		Right,
		Stretch
	}
}
