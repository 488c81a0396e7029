namespace editor
{
    /// <summary>
    /// Element header types (Element.ELEMENTS) as PopPads names them in its structure.
    /// </summary>
    public enum MidiElementType
    {
        TILE_ELEMENT = (int)Element.ELEMENTS.ELEMENT_PAD,
        FUNCTION_ELEMENT = (int)Element.ELEMENTS.ELEMENT_BUTTON,
        AREA_ELEMENT = (int)Element.ELEMENTS.ELEMENT_AREA,
        SCRIPT_ELEMENT = (int)Element.ELEMENTS.ELEMENT_SCRIPT
    }

    /// <summary>
    /// Element header types as GrandFretboard names them in script targets ("c6" = every string).
    /// </summary>
    public enum ELEMENT_TYPE
    {
        ELEMENT_STRING = (int)Element.ELEMENTS.ELEMENT_STRING
    }

    /// <summary>
    /// Script parameter Strips writes into its min/max button scripts: the strip's value.
    /// </summary>
    public enum ParameterType
    {
        PARAMETER_VALUE = (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X
    }

    /// <summary>
    /// Module header type (Module.MODULES) as PopPads names it.
    /// </summary>
    public enum MidiHeaderType
    {
        POP_PAD = (int)Module.MODULES.MODULE_POP_PADS
    }

    /// <summary>
    /// Position of the module tag written into the header; the three-slot Pop modules use 3.
    /// </summary>
    public enum TagPosition
    {
        POSITION_RIGHT_BOTTOM = 3
    }

    /// <summary>
    /// READ_ONLY is the default of the "Locked" checkbox (unchecked, as every other module passes
    /// 0); HORIZONTAL_STRIP is the 90 degree rotation bit of the module options.
    /// </summary>
    public enum ModuleOptionEnum
    {
        READ_ONLY = 0,
        HORIZONTAL_STRIP = (int)MidiObject.INSTRUMENT_OPTIONS.OPTION_ROTATE_90
    }
}
