/*
 * Defines the abstract base for editor modules: a row of slots holding foreground and background
 * elements, with a color id, rotation and read-only state that are pushed down to those elements
 * and their settings. The same object is written and read three ways. XML goes through
 * getDescription and loadFromXmlDescription, a packed binary MIDI block through getMidiDescription
 * and loadMidiData, and a WPF view is built lazily from the layer-sorted elements and also
 * rendered to bitmaps for thumbnails. The static AllocateModule overloads map a stored type id to
 * a concrete subclass, and fall back to Unknown when the id is not mapped or loading fails. The
 * element lists and settings must exist before rotation, color or options are assigned, which the
 * constructors handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace editor
{
    /// <summary>
    /// Also acts as the delegate of its own settings, so settingDidChange and settingsDidLoad
    /// receive changes made through that settings object. PropertyChanged notifies bound views
    /// about readOnly, isSelected and libraryImageSource.
    /// </summary>
    public abstract class Module : LibraryEntry, SettingsDelegate, INotifyPropertyChanged
    {
        /// <summary>
        /// Type ids stored in the XML "Type" entry and passed to the subclass constructor;
        /// classFromType maps only some of these ids to a class.
        /// </summary>
        public enum MODULES
        {
            MODULE_UNKNOWN = 0,
            MODULE_AREA = 1,
            MODULE_AREACONTROL = 2,                             // Unused 04/04/19
            MODULE_BUBBLES = 3,
            MODULE_BIGPADS = 4,
            MODULE_PADS = 5,
            MODULE_FRETBOARD = 6,
            MODULE_GRAND_FRETBOARD = 7,
            MODULE_STRINGS = 8,               // Unused 04/04/19
            MODULE_STRIPS = 9,
            MODULE_ROUNDS = 10,
            MODULE_PADS_3_3 = 11,             // Unused 04/04/19
            MODULE_SYNTH = 12,
            MODULE_KEYBOARD = 13,             // Unused 04/04/19
            MODULE_SCALER = 14,
            MODULE_MULTIPOINT = 15,           // Unused 04/04/19
            MODULE_STICKS_PADS = 16,          // Unused 04/04/19
            MODULE_GRAND_SYNTH = 17,
            MODULE_UVI_WALKER = 18,           // Unused 04/04/19
            MODULE_PADS_RACK = 19,            // Unused 04/04/19
            MODULE_STRUMMING = 20,            // Unused 04/04/19
            MODULE_BIG_PERC = 21,             // Unused 04/04/19
            MODULE_POP_KEYS = 22,
            MODULE_POP_SCALER = 23,
            MODULE_POP_FRETBOARD = 24,
            MODULE_POP_PADS = 25,
            MODULE_MINI_KEYS = 26,            
			MODULE_POP_AUDIO = 27,

        };

        /// <summary>
        /// Color ids stored in the "Color" entry and setting. getColorFromId turns each id into a
        /// name and an RGB value, and getColorIdWithName goes the other way.
        /// </summary>
        public enum MODULE_COLORS {
            MODULE_COLOR_UNKNOWN = 0,
            MODULE_COLOR_RED = 1,
            MODULE_COLOR_BLUE = 2,
            MODULE_COLOR_YELLOW = 3,
            MODULE_COLOR_PURPLE = 4,
            MODULE_COLOR_PINK = 5,
            MODULE_COLOR_GREEN = 6,
            MODULE_COLOR_ORANGE = 7,
            MODULE_COLOR_GRAY = 8,
            MODULE_COLOR_PANTONE_3005C = 9,
            MODULE_COLOR_PANTONE_638C = 10,
            MODULE_COLOR_PANTONE_319C = 11,
            MODULE_COLOR_PANTONE_3245C = 12,
            MODULE_COLOR_PANTONE_116C = 13,
            MODULE_COLOR_PANTONE_137C = 14,
            MODULE_COLOR_PANTONE_1585C = 15,
            MODULE_COLOR_PANTONE_172C = 16,
            MODULE_COLOR_PANTONE_353C = 17,
            MODULE_COLOR_PANTONE_WARM_RED_C = 18
        };

        public const int DYNAMIC_PAD_LOW = 40;
        public const int DYNAMIC_PAD_HIGH = 70;
        public const int DYNAMIC_KEY_LOW = 40;
        public const int DYNAMIC_KEY_HIGH = 60;
        public const int DYNAMIC_STRING_LOW = 30;
        public const int DYNAMIC_STRING_HIGH = 50;
        public const int DYNAMIC_AREA_LOW = 40;
        public const int DYNAMIC_AREA_HIGH = 70;
        public const int DYNAMIC_BUBBLE_LOW = 80;
        public const int DYNAMIC_BUBBLE_HIGH = 110;
        public const int DYNAMIC_BUBBLE_SCALER_LOW = 80;
        public const int DYNAMIC_BUBBLE_SCALER_HIGH = 107;

        protected int versionIndex; // If a module component changes, remind its version. For backward compatibility.

        /// <summary>
        /// When true, getMidiDescription returns null and loadMidiData returns 0 before touching
        /// any data.
        /// </summary>
        public bool invalid;

        /// <summary>
        /// Background elements are drawn and rotated with the module but added disabled, and they
        /// are never written to XML or MIDI: getDescription, getMidiDescription and loadMidiData
        /// iterate only elementList.
        /// </summary>
        public List<Element> backgroundElementList;
        public List<Element> elementList;
        public ModuleDelegate moduleDelegate;

        protected bool _fullPrivileges;

        /// <summary>
        /// Read-only from outside; changes go through the virtual setFullPrivileges, so an override
        /// runs on every change.
        /// </summary>
        public bool fullPrivileges
        {
            get
            {
                return _fullPrivileges;
            }
        }
        public virtual void setFullPrivileges(bool value)
        {
            _fullPrivileges = value;
        }

        private bool _readOnly;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the module itself, so a bound item can reach its owning module through this
        /// property.
        /// </summary>
        public object tag
        {
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Always reports collapsed and ignores assignment, so the module never shows as
        /// expandable.
        /// </summary>
        public bool isExpanded { get => false; set {} }

        /// <summary>
        /// Setting this writes the flag to the module settings and to each foreground element's
        /// settings, but not to background elements. It then notifies the module delegate and
        /// raises PropertyChanged.
        /// </summary>
        public bool readOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
                settings.readOnly = _readOnly;
                foreach (Element element in elementList)
                {
                    element.settings.readOnly = _readOnly;
                }
                if (this.moduleDelegate != null)
                {
                    this.moduleDelegate.modulePropertiesDidChange(this);
                }
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("readOnly"));
            }
        }

        private bool _locked;

        /// <summary>
        /// Only a true value propagates: it forces locked and readOnly on the module settings and
        /// on every foreground element's settings. Assigning false clears the field but leaves
        /// those settings as they are.
        /// </summary>
        public bool locked
        {
            get
            {
                return _locked;
            }
            set
            {
                _locked = value;
                if (_locked == true)
                {
                    settings.locked = true;
                    settings.readOnly = true;
                    foreach (Element element in elementList)
                    {
                        element.settings.locked = true;
                        element.settings.readOnly = true;
                    }
                }
            }
        }


        private bool _isSelected;

        /// <summary>
        /// Raises PropertyChanged("isSelected") on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("isSelected"));
            }
        }

        private int _moduleOptions;
        /// <summary>
        /// Bits 0x02 and 0x04 encode rotation and are decoded into _rotation here. Example: options
        /// 0x06 sets both bits, so rotation becomes 90 + 180 = 270. Unlike the rotation setter,
        /// this updates only the backing field and does not re-rotate the elements.
        /// </summary>
        public int moduleOptions
        {
            get
            {
                return _moduleOptions;
            }
            set
            {
                _moduleOptions = value;
                _rotation = 0;
                // Reads the property, so it tests the value just stored in _moduleOptions.
                if ((moduleOptions & 0x02) != 0)
                {
                    _rotation += 90;
                }
                if ((moduleOptions & 0x04) != 0)
                {
                    _rotation += 180;
                }
            }
        }

        private int _rotation;
        /// <summary>
        /// Encodes the angle back into bits 0x02 and 0x04 of moduleOptions and pushes it to every
        /// foreground and background element.
        /// </summary>
        public int rotation {
            get
            {
                return _rotation;
            }
            set
            {
                _rotation = value;
                // The rotation bits are cleared first so that the value is rebuilt from scratch.
                // Any angle other than 90, 180 or 270 (including 0) leaves both bits clear.
                _moduleOptions &= ~0x6; // Remove rotation
                if (_rotation == 90) {
                    _moduleOptions |= 0x02;
                }
                if (_rotation == 180) {
                    _moduleOptions |= 0x04;
                }
                if (_rotation == 270) {
                    _moduleOptions |= 0x06;
                }
                foreach (Element element in elementList)
                {
                    element.rotation = rotation;
                }
                foreach (Element element in backgroundElementList)
                {
                    element.rotation = rotation;
                }
            }
        }

        /// <summary>
        /// Assigning a color also stores it in the "Color" setting and raises libraryImageSource,
        /// so bound thumbnails are re-rendered with the new color.
        /// </summary>
        private int _color;        public int color {
            get
            {
                return _color;
            }
            set
            {
                _color = value;                settings.setIntValueOfSetting("Color", value);                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("libraryImageSource"));            }
        }

        public virtual string title
        {
            get
            {
                return "";
            }
        }

        public virtual string summary
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Number of 90 mm slots the module spans; sizeMM, the thumbnail widths and initModule's
        /// background layout all scale by it.
        /// </summary>
        public virtual int slotNbr
        {
            get
            {
                return 1;
            }
        }

        public virtual int tagPosition
        {
            get
            {
                return 1;
            }
        }
        
        public int type;
        public int version;
        public int revision;
        /// <summary>
        /// Example: a module with slotNbr 2 measures 180 by 90.
        /// </summary>
        public System.Windows.Size sizeMM
        {
            get
            {
                return new System.Windows.Size(slotNbr * 90, 90);
            }
        }

        /// <summary>
        /// The base returns the "Unknown" id, which is 0 (MODULE_COLOR_UNKNOWN).
        /// </summary>
        public virtual int defaultColor
        {
            get
            {
                return getColorIdWithName("Unknown");
            }
        }


        bool selected;
        /// <summary>
        /// Clearing the view goes through the moduleView setter, which raises libraryImageSource;
        /// the next read of moduleView rebuilds the view from the current elements.
        /// </summary>
        public virtual void updateModuleView()
        {
            moduleView = null;
        }
        public Element currentElement;
        /// <summary>
        /// The last element of the selection becomes currentElement; an empty list sets it to null.
        /// The delegate is told either way.
        /// </summary>
        public void selectionDidChange(List<Element> selectedElements)
        {
            Element element = null;
            if (selectedElements.Count > 0)
            {
                element = selectedElements.Last();
            }
            currentElement = element;
            if (moduleDelegate != null)
            {
                moduleDelegate.moduleSelectionDidChange(this);
            }
        }

        /*****************  SETTING OBJECT *******************/

        public Settings settings;

        /// <summary>
        /// Reacts to edits made in the settings panel. "Color" and "ReadOnly" are mirrored into the
        /// module state, and any other setting name is ignored here.
        /// </summary>
        public virtual void settingDidChange(Setting setting)
        {
            if (setting.dictionary["Name"].Equals("Color"))
            {
                // Writes the backing field rather than the color property, so the change is not
                // written back into the "Color" setting it came from.
                _color = (int)Utils.integerFromString((string)setting.dictionary["Value"]);
                updateModuleView();
                if (this.moduleDelegate != null)
                {
                    this.moduleDelegate.modulePropertiesDidChange(this);
                }
            }
            else if (setting.dictionary["Name"].Equals("ReadOnly"))
            {
                // The readOnly setter already propagates the flag to the elements and notifies the
                // delegate; the view is rebuilt afterwards.
                readOnly = Utils.boolFromString((string)setting.dictionary["Value"]);
                updateModuleView();
                if (this.moduleDelegate != null)
                {
                    this.moduleDelegate.modulePropertiesDidChange(this);
                }
            }
        }

        public virtual void settingsDidLoad()
        {
        }

        /**************** MIDI ******************/

        public virtual byte[] getMidiDescription()
        {
            // Builds a packed block: an InstrumentData header at offset 0, followed by the
            // marshalled bytes of each element's MIDI objects in getMidiStructure order. Returns
            // null when the module is invalid or any matched element yields a null object list.
            if (invalid == true)
            {
                return null;
            }
            // First, build a list of module components
            MidiObject.InstrumentData midiInstrument = new MidiObject.InstrumentData();
            // The header fields are filled here, but the header is marshalled only after the loop,
            // once its size and element count are known.
            List<MidiObject> midiObjectList = new List<MidiObject>();
            midiInstrument.instrumentHeader.midiHeader.type = 0; // Component type
            midiInstrument.instrumentHeader.midiHeader.version = 0; // Component version
            midiInstrument.revision = 0;
            midiInstrument.midiElementNbr = 0;
            midiInstrument.instrumentHeader.color = (byte)getColorIdWithName("Unknown");   // Useless for key
            midiInstrument.options = 0;
            // For each structure component, only the first foreground element with that name is
            // used; a component with no matching element adds nothing and is not counted.
            foreach (MidiStructureComponent component in this.getMidiStructure())
            {
                foreach (Element element in elementList)
                {
                    if (element.name.Equals(component.name))
                    {
                        // Elements flagged noMidi are skipped without being counted in
                        // midiElementNbr.
                        if (element.noMidi == true)
                            // Stop here, don't modify the value of midiInstrument.midiElementNbr
                            break;
                        List<MidiObject> objs = element.getMidiObjectList();
                        // A single failing element aborts the whole description, so a partial
                        // block is never returned.
                        if (objs == null)
                        {
                            return null;
                        }
                        foreach (MidiObject obj in objs)
                        {
                            midiObjectList.Add(obj);
                        }
                        midiInstrument.midiElementNbr++;
                        break;
                    }
                }
            }

            // size starts as the header size and grows by each object's size. Example: a header of
            // H bytes plus objects of 8 and 12 bytes gives a total of H + 20, with the objects at
            // offsets H and H + 8.
            midiInstrument.size = (ushort)Marshal.SizeOf(typeof(MidiObject.InstrumentData));
            byte[] midiDescriptionData = new byte[midiInstrument.size];
            // Write cursor for the payload; it begins right after the space reserved for the
            // header.
            int offsetSize = midiInstrument.size;
            // Copy the instrument part of the header
            foreach (MidiObject midiObject in midiObjectList)
            {
                midiInstrument.size += (ushort)midiObject.size;
                Array.Resize(ref midiDescriptionData, midiInstrument.size);
                // Objects that are already byte arrays are copied directly. Any other object is
                // treated as a structure and marshalled through a temporary unmanaged buffer.
                if (midiObject.midiElement.GetType().Name == "Byte[]")
                {
                    Buffer.BlockCopy((byte[])midiObject.midiElement, 0, midiDescriptionData, offsetSize, midiObject.size);
                }
                else
                {
                    // The buffer is sized to midiObject.size, so that value must match the
                    // marshalled size of the structure.
                    IntPtr midiElementPtr = Marshal.AllocHGlobal(midiObject.size);
                    Marshal.StructureToPtr(midiObject.midiElement, midiElementPtr, true);
                    Marshal.Copy(midiElementPtr, midiDescriptionData, offsetSize, midiObject.size);
                    Marshal.FreeHGlobal(midiElementPtr);
                }
                offsetSize += midiObject.size;
            }
            /******   Copy module structure to instrument header  ********/
            IntPtr midiInstrumentPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            // The header is marshalled last and overwrites the reserved bytes at offset 0, so the
            // stored size and element count reflect the loop above.
            Marshal.StructureToPtr(midiInstrument, midiInstrumentPtr, true);
            Marshal.Copy(midiInstrumentPtr, midiDescriptionData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(midiInstrumentPtr);
            return midiDescriptionData;
        }

        /// <summary>
        /// The base cannot parse a description and reports failure; subclasses may override it.
        /// </summary>
        public virtual bool setMidiDescription(byte[] midiDescription)
        {
            return false;
        }

        /// <summary>
        /// Reads a block written in the getMidiDescription layout, starting at offset. Returns the
        /// number of bytes consumed, or 0 on any failure, including an invalid module or empty
        /// data.
        /// </summary>
        public virtual int loadMidiData(byte[] midiData, int offset)
        {
            int midiSize = 0;
            if (invalid == true)
            {
                return 0;
            }
            if (midiData.Length == 0)
            {
                return 0;
            }
            // The header must fit completely between offset and the end of the array before it is
            // read.
            if (offset < 0 || offset >= midiData.Length || midiData.Length - offset < Marshal.SizeOf(typeof(MidiObject.InstrumentData)))
            {
                return 0;
            }

            MidiObject.InstrumentData midiInstrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));
            offset += Marshal.SizeOf(typeof(MidiObject.InstrumentData));
            midiSize += Marshal.SizeOf(typeof(MidiObject.InstrumentData));

            MidiStructureComponent[] moduleStructure = this.getMidiStructure();
            // The stored element count must equal the number of structure components exactly;
            // otherwise nothing past the header is loaded.
            if (moduleStructure.Length != midiInstrumentData.midiElementNbr)
            {
                return 0;
            }
            // Components are read in structure order, and each matched element reports how many
            // bytes it consumed. A component with no matching element advances nothing.
            foreach (MidiStructureComponent component in moduleStructure)
            {
                foreach (Element element in elementList)
                {
                    if (element.name.Equals(component.name))
                    {
                        int size = element.loadMidiData(midiData, offset);
                        // A zero size from an element means failure, so the whole load reports 0,
                        // even though the earlier elements have already been loaded.
                        if (size == 0)
                        {
                            return 0;
                        }
                        offset += size;
                        midiSize += size;
                        break;
                    }
                }
            }
            return midiSize;
        }

        /// <summary>
        /// The base structure is empty, so it exports only a header with zero elements and accepts
        /// only blocks whose midiElementNbr is 0.
        /// </summary>
        protected virtual MidiStructureComponent[] getMidiStructure()
        {
            return new MidiStructureComponent[0];
        }

        /// <summary>
        /// Attaches the element to this module and gives it the current rotation. The element stays
        /// enabled and takes part in XML, MIDI and read-only propagation.
        /// </summary>
        public void addElement(Element element)
        {
            elementList.Add(element);
            element.module = this;
            element.rotation = rotation;
        }

        /// <summary>
        /// Background elements get the same owner and rotation but are disabled, and they are kept
        /// out of XML, MIDI and readOnly propagation.
        /// </summary>
        public void addBackgroundElement(Element element)
        {
            backgroundElementList.Add(element);
            element.module = this;
            element.rotation = rotation;
            element.disabled = true;
        }

        /// <summary>
        /// Exact, case-sensitive match on foreground elements only; returns the first match, or
        /// null if there is none.
        /// </summary>
        public Element getElementWithName(string name)
        {
            foreach (Element element in elementList)
            {
                if (element.name.Equals(name))
                {
                    return element;
                }
            }
            return null;
        }

        /******************************************** VIEW ***********************************/
        private ModuleView _moduleView;

        /// <summary>
        /// Built on first read and cached until it is cleared through updateModuleView or the
        /// setter. selectDefault runs only on a freshly built view.
        /// </summary>
        public ModuleView moduleView
        {
            get
            {
                if (_moduleView == null)
                {
                    _moduleView = getModuleView();
                    _moduleView.selectDefault();
                }
                return _moduleView;
            }

            set
            {
                _moduleView = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("libraryImageSource"));
            }
        }

        Type moduleViewClass
        {
            get
            {
                return typeof(ModuleView); // Virtual class: used by generic folder and unknown module
            }
        }

        /// <summary>
        /// Both thumbnail sizes keep a square per slot: 33 or 40 pixels high and that many pixels
        /// wide per slot. Example: slotNbr 2 gives 66 by 33 and 80 by 40.
        /// </summary>
        public ImageSource moduleCollectionImageSource {
            get
            {
                return getImageSource(new Rect(0, 0, 33 * slotNbr, 33));
            }
        }
        public ImageSource libraryImageSource {
            get
            {
                return getImageSource(new Rect(0, 0, 40 * slotNbr, 40));
            }
        }

        /// <summary>
        /// Renders a newly built view, not the cached moduleView, at 96 DPI in Pbgra32 format.
        /// Measure and Arrange have to run first so that the view has a layout when it is rendered.
        /// </summary>
        public ImageSource getImageSource(Rect rect) {
            ModuleView modView = getModuleView();
            modView.color = (Color)getColorFromId(color)["Color"];
            modView.Width = rect.Width;
            modView.Height = rect.Height;
            modView.Measure(new Size(rect.Width, rect.Height));
            modView.Arrange(new Rect(new Size(rect.Width, rect.Height)));
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int) rect.Width, (int) rect.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(modView);
            return bitmap;
        }
        /// <summary>
        /// Wraps the rendered bitmap in an Image control with the same width and height as rect.
        /// </summary>
        public Image getThumbnailWithRect(Rect rect) {
            ImageSource source = getImageSource(rect);
            return new Image() { Width = rect.Width, Height = rect.Height, Source = source };
        }

        /// <summary>
        /// Creates the view through moduleViewClass and adds elements from back to front.
        /// Background elements come before foreground ones within the same layer, because they are
        /// first in the combined list.
        /// </summary>
        private ModuleView getModuleView()
        {
            ModuleView moduleView = (ModuleView)Activator.CreateInstance(moduleViewClass);
            moduleView.module = this;
            List<Element> elements = new List<Element>();
            List<Element> sortedElements = new List<Element>();
            elements.AddRange(backgroundElementList);
            elements.AddRange(elementList);
            sortedElements.AddRange(elements);
            // The comparison sorts by layerNbr and breaks ties by position in the combined list.
            // That keeps the order stable even though List.Sort on its own does not preserve the
            // order of equal items.
            sortedElements.Sort(new Comparison<Element>((element1, element2) => {
                if (element1 == element2) {
                    return 0;
                }

                if (element1.layerNbr > element2.layerNbr)
                    return 1;
                if (element1.layerNbr < element2.layerNbr)
                    return -1;

                // IndexOf scans the list on each comparison, so sorting costs grow faster than
                // linearly with the number of elements.
                if (elements.IndexOf(element1) > elements.IndexOf(element2))
                    return 1;
                return -1;
            }));
            foreach(Element element in sortedElements) {
                moduleView.addElement(element);
            }
            moduleView.color = (Color)getColorFromId(color)["Color"];
            return moduleView;
        }

        /// <summary>
        /// Maps an id to a color name and hands it to getColorWithName. Any id outside the table,
        /// including 0, resolves to "Unknown".
        /// </summary>
        Dictionary<string, object> getColorFromId(int colorId)
        {
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_RED)
            {
                return getColorWithName("Red");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_BLUE)
            {
                return getColorWithName("Blue");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_YELLOW)
            {
                return getColorWithName("Yellow");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PURPLE)
            {
                return getColorWithName("Purple");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PINK)
            {
                return getColorWithName("Pink");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_GREEN)
            {
                return getColorWithName("Green");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_ORANGE)
            {
                return getColorWithName("Orange");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_GRAY)
            {
                return getColorWithName("Gray");
            }
            // NEW COLORS

            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_3005C)
            {
                return getColorWithName("Pantone3005C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_638C)
            {
                return getColorWithName("Pantone638C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_319C)
            {
                return getColorWithName("Pantone319C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_3245C)
            {
                return getColorWithName("Pantone3245C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_172C)
            {
                return getColorWithName("Pantone172C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_1585C)
            {
                return getColorWithName("Pantone1585C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_137C)
            {
                return getColorWithName("Pantone137C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_116C)
            {
                return getColorWithName("Pantone116C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_353C)
            {
                return getColorWithName("Pantone353C");
            }
            if (colorId == (int)MODULE_COLORS.MODULE_COLOR_PANTONE_WARM_RED_C)
            {
                return getColorWithName("PantoneWarmRedC");
            }
            return getColorWithName("Unknown");
        }

        /// <summary>
        /// Returns a dictionary with a "Name" key holding the requested name and a "Color" key
        /// holding an opaque Color; getImageSource and getModuleView read only "Color".
        /// </summary>
        Dictionary<string, object> getColorWithName(string colorName)
        {
            Dictionary<string, object> dico = new Dictionary<string, object>();
            if (colorName == "Red")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(203), (byte)(11), (byte)(28));
                return dico;
            }
            if (colorName == "Blue")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(37), (byte)(124), (byte)(194));
                return dico;
            }
            if (colorName == "Yellow")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(235), (byte)(198), (byte)(33));
                return dico;
            }
            if (colorName == "Purple")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(137), (byte)(42), (byte)(214));
                return dico;
            }
            if (colorName == "Pink")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(250), (byte)(62), (byte)(90));
                return dico;
            }
            if (colorName == "Green")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(5), (byte)(135), (byte)(115));
                return dico;
            }
            if (colorName == "Orange")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(245), (byte)(128), (byte)(43));
                return dico;
            }
            if (colorName == "Gray")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(100), (byte)(100), (byte)(100));
                return dico;
            }

            // NEW COLORS

            if (colorName == "Pantone3005C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(0), (byte)(118), (byte)(204));
                return dico;
            }
            if (colorName == "Pantone638C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(0), (byte)(178), (byte)(222));
                return dico;
            }
            if (colorName == "Pantone319C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(54), (byte)(204), (byte)(218));
                return dico;
            }
            if (colorName == "Pantone3245C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(123), (byte)(221), (byte)(216));
                return dico;
            }
            if (colorName == "Pantone172C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(253), (byte)(71), (byte)(3));
                return dico;
            }
            if (colorName == "Pantone1585C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(255), (byte)(105), (byte)(0));
                return dico;
            }
            if (colorName == "Pantone137C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(255), (byte)(159), (byte)(0));
                return dico;
            }
            if (colorName == "Pantone116C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(255), (byte)(206), (byte)(0));
                return dico;
            }
            if (colorName == "Pantone353C")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(129), (byte)(223), (byte)(156));
                return dico;
            }
            if (colorName == "PantoneWarmRedC")
            {
                dico["Name"] = colorName;
                dico["Color"] = Color.FromArgb((byte)(255), (byte)(242), (byte)(58), (byte)(58));
                return dico;
            }

            // Unknown/default: Gray
            dico["Name"] = colorName;
            // An unmatched name keeps its own text under "Name" but gets this fallback color,
            // which is not the same value as the "Gray" entry above.
            dico["Color"] = Color.FromArgb((byte)(255), (byte)(104), (byte)(104), (byte)(104));
            return dico;
        }

        /// <summary>
        /// Inverse of getColorFromId for names in the table; any other name, including "Unknown",
        /// returns 0.
        /// </summary>
        public int getColorIdWithName(string colorName)
        {
            if (colorName == "Red")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_RED;
            }
            if (colorName == "Blue")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_BLUE;
            }
            if (colorName == "Yellow")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_YELLOW;
            }
            if (colorName == "Purple")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PURPLE;
            }
            if (colorName == "Pink")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PINK;
            }
            if (colorName == "Green")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_GREEN;
            }
            if (colorName == "Orange")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_ORANGE;
            }
            if (colorName == "Gray")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_GRAY;
            }

            // NEW COLORS

            if (colorName == "Pantone3005C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_3005C;
            }
            if (colorName == "Pantone638C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_638C;
            }
            if (colorName == "Pantone319C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_319C;
            }
            if (colorName == "Pantone3245C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_3245C;
            }
            if (colorName == "Pantone172C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_172C;
            }
            if (colorName == "Pantone1585C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_1585C;
            }
            if (colorName == "Pantone137C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_137C;
            }
            if (colorName == "Pantone116C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_116C;
            }
            if (colorName == "Pantone353C")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_353C;
            }
            if (colorName == "PantoneWarmRedC")
            {
                return (int)MODULE_COLORS.MODULE_COLOR_PANTONE_WARM_RED_C;
            }
            return (int)MODULE_COLORS.MODULE_COLOR_UNKNOWN;
        }

        /// <summary>
        /// Returns width truncated or plus one, whichever makes a span starting at the rounded pos
        /// end nearer to pos + width. Example: pos 10.3 and width 20.4 give an end of 30.7; the
        /// start rounds to 10, 30 is 0.7 short and 31 is 0.3 over, so the result is 21.
        /// </summary>
        protected int getPreferredWidth(double pos, double width)
        {
            double posEnd = pos + width;
            int roundedSize = (int)Math.Round(pos);
            int intWidth = roundedSize + (int)width;
            // Distance from the exact end up to start + width + 1; toFloorSize is the distance
            // down to start + width. Math.Round rounds halves to even, so a pos of 10.5 starts at
            // 10.
            double toRoundSize = (roundedSize + (int)width + 1) - posEnd;
            double toFloorSize = posEnd - intWidth;
            // Example: pos 10.0 and width 20.2 end at 30.2, so the over-distance 0.8 is larger
            // than the short-distance 0.2, and 20 is returned.
            if (toRoundSize > toFloorSize)
            {
                return (int)width;
            }
            else
            {
                return (int)width + 1;
            }
        }


        /*************************************************** XML ***********************************************/

        public XmlEntry getDescription()
        {
            // Builds a module dictionary with Type, Version, Revision, Color, Options, ReadOnly,
            // the foreground ElementList and Settings, and then converts it to an XmlEntry named
            // after libraryName.
            Dictionary<string, object> xmlEntry = new Dictionary<string, object>();
            xmlEntry["DictionaryType"] = ((int)XmlEntry.XML_TYPE.XML_TYPE_MODULE).ToString();
            // An Unknown module re-emits the description it was loaded from, so data this editor
            // cannot model passes through unchanged.
            if (this.GetType() == typeof(Unknown))
            {
                // Return current description
                return XmlEntry.getXmlEntryFromDescription(((Unknown)this).originalDescription);
            }
            xmlEntry["Type"] = Utils.stringFromInteger(type);
            xmlEntry["Version"] = Utils.stringFromInteger(version);
            xmlEntry["Revision"] = Utils.stringFromInteger(revision);
            xmlEntry["Color"] = Utils.stringFromInteger(color);
            xmlEntry["Options"] = Utils.stringFromInteger(moduleOptions);
            xmlEntry["ReadOnly"] = Utils.stringFromBoolean(readOnly);
            // Create element list
            List<object> entries = new List<object>();
            // Elements that return a null description are left out of the list.
            foreach (Element element in elementList)
            {
                XmlEntry entry = element.getDescription();
                if (entry != null)
                {
                    entries.Add(entry);
                }
            }
            xmlEntry["ElementList"] = entries;
            xmlEntry["Settings"] = settings.getDescription();
            return XmlEntry.getXmlEntryForObject(xmlEntry, this.libraryName);
        }

        /// <summary>
        /// Only the ids listed here map to a class; every other id returns null, and the XmlEntry
        /// overload of AllocateModule then uses Unknown.
        /// </summary>
        private static Type classFromType(MODULES typeId)
        {
            if (typeId == MODULES.MODULE_UNKNOWN)
            {
                return typeof(Unknown);
            }
            if (typeId == MODULES.MODULE_PADS)
            {
                return typeof(Pads);
            }
            if (typeId == MODULES.MODULE_STRIPS)
            {
                return typeof(Strips);
            }
            if (typeId == MODULES.MODULE_SYNTH)
            {
                return typeof(Synth);
            }
            if (typeId == MODULES.MODULE_AREA)
            {
                return typeof(Area);
            }
            if (typeId == MODULES.MODULE_ROUNDS)
            {
                return typeof(Rounds);
            }
            if (typeId == MODULES.MODULE_FRETBOARD)
            {
                return typeof(Fretboard);
            }
            if (typeId == MODULES.MODULE_BUBBLES)
            {
                return typeof(Bubbles);
            }
            if (typeId == MODULES.MODULE_SCALER)
            {
                return typeof(Scaler);
            }
            if (typeId == MODULES.MODULE_GRAND_SYNTH)
            {
                return typeof(GrandSynth);
            }
            if (typeId == MODULES.MODULE_GRAND_FRETBOARD)
            {
                return typeof(GrandFretboard);
            }
            if (typeId == MODULES.MODULE_POP_KEYS)
            {
                return typeof(PopKeys);
            }
            if (typeId == MODULES.MODULE_POP_SCALER)
            {
                return typeof(PopScaler);
            }
            if (typeId == MODULES.MODULE_POP_FRETBOARD)
            {
                return typeof(PopFretboard);
            }
            if (typeId == MODULES.MODULE_POP_PADS)
            {
                return typeof(PopPads);
            }
            if (typeId == MODULES.MODULE_POP_AUDIO)
            {
                return typeof(PopAudio);
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unmapped id. The chosen class must have a constructor taking three
        /// ints (type, version, options), or Activator.CreateInstance throws.
        /// </summary>
        public static Object AllocateModule(MODULES typeId, int version, int options)
        {
            Type klass = classFromType(typeId);
            if (klass == null)
            {
                return null;
            }
            return Activator.CreateInstance(klass, new object[] { (int)typeId, version, options });
        }

        /// <summary>
        /// Copies a module by writing it to XML and loading that back into a newly allocated
        /// instance.
        /// </summary>
        public static Object AllocateModule(Module module)
        {
            if (module == null)
            {
                return null;
            }
            return AllocateModule(module.getDescription());
        }

        /// <summary>
        /// Reads Type, Version and Options, builds the matching subclass and loads the whole
        /// description into it. Returns null for a non-module entry, and otherwise always returns a
        /// module, using Unknown when the type is unmapped or the load fails.
        /// </summary>
        public static Object AllocateModule(XmlEntry xmlDescription)
        {
            if (xmlDescription.type != XmlEntry.XML_TYPE.XML_TYPE_MODULE)
            {
                return null;
            }
            string typeStr, versionStr, optionStr;
            typeStr = xmlDescription.getValueForEntry("Type");
            versionStr = xmlDescription.getValueForEntry("Version");
            optionStr = xmlDescription.getValueForEntry("Options");
            int type = (int)Utils.integerFromString(typeStr);
            int version = (int)Utils.integerFromString(versionStr);
            int options = (int)Utils.integerFromString(optionStr);
            if (version == 1) { /* Version 1 was used only until Version 3 development version */
                version = 3;
            }
            Module module = (Module)AllocateModule((MODULES)type, version, options);
            if (module == null)
            {
                // An unmapped type still gets a module object, so the entry is not lost.
                module = new Unknown(type, version, options);
            }
            // On failure, the half-loaded module is replaced by an Unknown that holds the full
            // original text, which getDescription will later emit unchanged.
            if (module.loadFromXmlDescription(xmlDescription) == false)
            {
                module = new Unknown(type, version, options);
                ((Unknown)module).originalDescription = xmlDescription.getStringDescription();
            }
            return module;
        }

        /// <summary>
        /// Loads the entry into every foreground element whose name matches it, ignoring case. An
        /// entry that matches no element is ignored and counts as success. The version argument
        /// receives the stored revision.
        /// </summary>
        protected virtual bool loadElementFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            foreach (Element element in elementList)
            {
                if (element.name.Equals(xmlDescription.name, StringComparison.OrdinalIgnoreCase))
                {
                    if (element.loadFromXmlDescription(xmlDescription) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the entry tree depth first: the node itself if it is a setting, then each child.
        /// The first failure stops the walk and is passed up.
        /// </summary>
        protected bool _loadSettingFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            if (xmlDescription.type == XmlEntry.XML_TYPE.XML_TYPE_SETTING)
            {
                if (!loadSettingFromXmlDescription(xmlDescription, version))
                {
                    return false;
                }
            }
            foreach (XmlEntry child in xmlDescription.children)
            {
                if (!_loadSettingFromXmlDescription(child, version))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Entries with an empty name are skipped as success; any other entry is applied to the
        /// setting of the same name, and its result decides success.
        /// </summary>
        protected virtual bool loadSettingFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            if (xmlDescription.name.Equals("", StringComparison.OrdinalIgnoreCase))
            {
                // Probably SettingsList, ignore it
                return true;
            }
            return settings.setValueOfSetting(xmlDescription.name, xmlDescription.value);
        }

        /// <summary>
        /// Runs in two passes. The first finds Revision (0 if missing) and rejects a description
        /// newer than this.revision. The second applies the entries in document order. A failure in
        /// the second pass returns false with the earlier entries already applied.
        /// </summary>
        public bool loadFromXmlDescription(XmlEntry xmlDescription)
        {
            if (xmlDescription.type != XmlEntry.XML_TYPE.XML_TYPE_MODULE)
            {
                return false;
            }
            int revision = 0;
            // The revision is read before anything is applied, because it both gates the load and
            // is passed to the element and setting loaders.
            foreach (XmlEntry entry in xmlDescription.children)
            {
                if (entry.name.Equals("Revision", StringComparison.OrdinalIgnoreCase))
                {
                    revision = (int)Utils.integerFromString(entry.value);
                    break;
                }
            }
            if (revision > this.revision)
            {
                /* Revision is higher than our stored value, don't even try */
                return false;
            }
            // The library name comes from the entry name and replaces the title set in the
            // constructor.
            libraryName = xmlDescription.name;
            // Each value goes through its property setter: color also writes the "Color" setting,
            // and readOnly propagates to the elements.
            foreach (XmlEntry entry in xmlDescription.children)
            {
                if (entry.name.Equals("Color", StringComparison.OrdinalIgnoreCase))
                {
                    color = (int)Utils.integerFromString(entry.value);
                }
                else if (entry.name.Equals("Options", StringComparison.OrdinalIgnoreCase))
                {
                    // The moduleOptions setter updates only the stored rotation value; the
                    // elements keep the rotation they had.
                    moduleOptions = (int)Utils.integerFromString(entry.value);
                }
                else if (entry.name.Equals("ReadOnly", StringComparison.OrdinalIgnoreCase))
                {
                    readOnly = Utils.boolFromString(entry.value);
                }
                else if (entry.name.Equals("ElementList", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XmlEntry childEntry in entry.children)
                    {
                        // The loaders receive the stored revision, not the module version.
                        if (loadElementFromXmlDescription(childEntry, revision) == false)
                        {
                            /* Something went wrong while parsing */
                            return false;
                        }
                    }
                }
                else if (entry.name.Equals("SettingsList", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XmlEntry childEntry in entry.children)
                    {
                        if (_loadSettingFromXmlDescription(childEntry, revision) == false)
                        {
                            /* Something went wrong while parsing */
                            return false;
                        }
                    }
                    // Runs only after the whole SettingsList has loaded. The constructor sets this
                    // delegate to the module itself, so by default settingsDidLoad is called on
                    // this module.
                    if (settings.settingsDelegate != null)
                    {
                        settings.settingsDelegate.settingsDidLoad();
                    }
                }
            }
            // Clearing the cached view makes it rebuild from the loaded values on its next read.
            updateModuleView();
            return true;
        }

        /***************************  INIT ***********************/
        protected virtual void initModule()
        {
            // Adds three background elements sized from slotNbr: a full-size colorizable body with
            // a 10 mm corner radius, a 10 by 45 center bar at y 30, and a 12 by 12 port at y 10.
            Element element = new Element();
            Rect rect;

            // Background
            rect = new Rect();
            rect.X = 0;
            rect.Y = 0;
            rect.Width = slotNbr * 90;
            rect.Height = 90;
            element.radiusMM = 10;
            element.dimensionMM = rect;
            element.isColorizable = true;
            addBackgroundElement(element);
            // Center line
            element = new Element();
            rect = new Rect();
            rect.Width = 10;
            rect.Height = 45;
            // Centers the bar horizontally. Example: with slotNbr 1 the width is 90, so x = 45 - 5
            // = 40. A multiple of 90 is always even, so the integer division by 2 is exact.
            rect.X = (slotNbr * 90 / 2) - rect.Size.Width / 2;
            rect.Y = 30;
            element.radiusMM = 3;
            element.dimensionMM = rect;
            element.isColorizable = false;
            addBackgroundElement(element);
            // PORT
            element = new Element();
            rect = new Rect();
            rect.Width = 12;
            rect.Height = 12;
            rect.X = (slotNbr * 90 / 2) - rect.Size.Width / 2;
            rect.Y = 10;
            // The radius is larger than the 12 mm square, so the port is drawn fully rounded.
            element.radiusMM = 90;
            element.dimensionMM = rect;
            element.isColorizable = false;
            addBackgroundElement(element);
        }

        /// <summary>
        /// The element lists and settings are created before rotation is assigned, because the
        /// rotation setter iterates both lists and the color and readOnly paths use settings.
        /// </summary>
        public Module() : base()
        {
            elementList = new List<Element>();
            backgroundElementList = new List<Element>();
            revision = 0;
            invalid = false;
            settings = new Settings();
            settings.settingsName = "Module properties";
            settings.settingsDelegate = this;
            settings.owner = this;
            // Assigning through the setter clears the rotation bits in moduleOptions and sets
            // every existing element to 0.
            rotation = 0;
            // title is virtual, so a subclass override runs here before the subclass constructor
            // body; it must not depend on fields that body sets.
            this.libraryName = this.title;
        }
        /// <summary>
        /// This is the signature that AllocateModule calls through Activator.CreateInstance with
        /// the type id, version and options.
        /// </summary>
        public Module(int type, int version, int options) : this()
        {
            this.type = type;
            this.version = version;
            this.color = this.getColorIdWithName("Unknown"); // To be rewrited by module subclasses
            // Options are applied last, so the rotation decoded from them replaces the 0 set by
            // the base constructor.
            this.moduleOptions = options;
        }
    }
}
