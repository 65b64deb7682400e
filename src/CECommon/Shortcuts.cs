namespace CECommon
{
    /// <summary>
    /// Keyboard shortcuts of form buttons, stored as int
    /// </summary>
    public enum Shortcuts
    {
        None,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        CtrlF1, CtrlF2, CtrlF3, CtrlF4, CtrlF5, CtrlF6, CtrlF7, CtrlF8, CtrlF9, CtrlF10, CtrlF11, CtrlF12
    }
}
