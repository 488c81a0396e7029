namespace editor
{
    /// <summary>
    /// Base of the library tree items, Module and Folder: the name shown and saved, and the folder
    /// holding the entry.
    /// </summary>
    public class LibraryEntry
    {
        public string libraryName { get; set; }

        public Folder libraryParentFolder { get; set; }
    }
}
