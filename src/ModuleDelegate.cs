namespace editor
{
    /// <summary>
    /// Callback contract through which a module reports property edits and selection changes to its
    /// owner.
    /// </summary>
    public interface ModuleDelegate
    {
        /**
         * A delegate to notify the owner the properties have changed.
         * @param module Reference to the module.
         */
        void modulePropertiesDidChange(Module module);

        /**
         * A delegate to notify the owner the module selection has changed.
         * @param module Reference to the module.
         */
        void moduleSelectionDidChange(Module module);
    }
}
