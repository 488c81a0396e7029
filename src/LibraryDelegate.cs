namespace editor
{
    /// <summary>
    /// Callback contract through which the library reports a changed module selection.
    /// </summary>
    public interface LibraryDelegate
    {
        /**
	    * A delegate to notify the owner the module selection has changed.
	    * @param module Reference to the library module.
	    */
        void librarySelectionDidChange(Module module);
    }
}
