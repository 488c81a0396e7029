namespace editor
{
    /// <summary>
    /// Position of the module tag written into the header; the three-slot Pop modules use 3.
    /// </summary>
    public enum TagPosition
    {
        POSITION_RIGHT_BOTTOM = 3
    }

    /// <summary>
    /// READ_ONLY is the default of the "Locked" checkbox (unchecked, as every other module passes
    /// 0).
    /// </summary>
    public enum ModuleOptionEnum
    {
        READ_ONLY = 0
    }
}
