namespace editor {
    /// <summary>
    /// A type code paired with the name shown in editor lists.
    /// </summary>
    public class MidiStructureComponent {
        public int type;
        public string name; // Keep it public for UI comboBox

        public MidiStructureComponent(int type, string name) {
            this.type = type;
            this.name = name;
        }
    }
}
