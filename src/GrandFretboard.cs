/*
 * Describes a fretboard instrument module for the editor: six string elements, an invisible
 * ALL_STRINGS element that holds shared string settings, two octave buttons, two function pads and
 * an init script element. The constructor finds versionIndex, and initModule uses it to read
 * per-version millimetre geometry and build the settings and elements. settingDidChange copies
 * edits from ALL_STRINGS to each STRING element, or clears the shared value when one string
 * diverges, and refreshes enabled states through updateModuleView. getMidiDescription writes
 * module-level settings into element scripts and header options before and after base
 * serialization. loadMidiData reverses this by decoding the options, parsing the init script text
 * and inferring the tuning and shared values from the strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace editor
{
	/// <summary>
	/// Module-level settings are kept in sync with the element settings in both directions: when
	/// writing in getMidiDescription and when reading in loadMidiData.
	/// </summary>
	public class GrandFretboard : Module
	{
		// Tunning tables
		static byte[] standardTuning = new byte[] { 5, 5, 5, 4, 5 };
		/// <summary>
		/// Each entry lists the semitone steps between adjacent strings, and its position is the
		/// value stored in the Tunning combobox. Only index 0 exists, so any other tuning index is
		/// out of range.
		/// </summary>
		static TUNING[] tuningTable = new TUNING[]
		{
			new TUNING { size = standardTuning.Length, table = standardTuning},
		};

		/// <summary>
		/// Computes each STRINGn note as startNote plus the first n-1 steps of the chosen tuning.
		/// With tuning 0 and startNote 40 the strings get 40, 45, 50, 55, 59 and 64.
		/// </summary>
		private void updateNotesWithTuning(int tuning, int startNote)
		{
			// loadMidiData stores -1 in Tunning and Note when the strings match no table entry, so
			// a later edit of only one of them stops here with a warning.
			if ((tuning == -1) || (startNote == -1))
			{
				MessageBox.Show("Please adjust both First note and Tuning parameters", "Warning", MessageBoxButton.OK);
				return;
			}

			// tuning must be a valid index into tuningTable.
			TUNING t = tuningTable[tuning];

			// Get elements
			foreach (Element e in elementList)
			{
				if (e.name.IndexOf("STRING") == 0)
				{
					int value = startNote;
					// Names are "STRING1" to "STRING6", so the text after the six-letter prefix is
					// the 1-based string number and index is the count of steps to add.
					int index = int.Parse(e.name.Substring(6)) - 1;
					for (int i = 0; i < index; ++i)
					{
						// The modulo lets a tuning shorter than the string count repeat its
						// pattern. With five steps and six strings, i never goes past 4, so no
						// wrap happens here.
						value += t.table[i % t.size];
					}
					e.settings.setIntValueOfSetting("Note", value);
				}
			}
		}

		/// <summary>
		/// Sets the enabled state of module and element settings from the MPE, Expert and Fretless
		/// checkboxes. It runs after each of those changes, and the init script built in
		/// getMidiDescription reads the disabled flags it sets.
		/// </summary>
		public override void updateModuleView()
		{
			// Do not change anything if the module is invalid
			if (invalid) return;

			base.updateModuleView();

			// Mpe Channels
			Setting setting = settings.getSettingWithName("MpeChannels");
			// The MPE channel range is editable only while MPE is on.
			if (settings.getIntValueOfSetting("MPE") == 0)
			{
				setting.disabled = true;
			}
			else
			{
				setting.disabled = false;
			}
			setting.update();

			// Module
			int expertMode = settings.getIntValueOfSetting("Expert");
			foreach (Element e in elementList)
			{
				// Expert off means every string is edited through ALL_STRINGS, so the individual
				// strings are disabled. Expert on reverses this. Elements with neither prefix are
				// left as they are.
				if (expertMode == 0)
				{
					if (e.name.IndexOf("STRING") == 0) e.disabled = true;
					else if (e.name.IndexOf("ALL_STRINGS") == 0) e.disabled = false;
				}
				else
				{
					if (e.name.IndexOf("STRING") == 0) e.disabled = false;
					else if (e.name.IndexOf("ALL_STRINGS") == 0) e.disabled = true;
				}
			}

			// Get all strings handle
			Element allStrings = null;
			foreach (Element e in elementList)
			{
				if (e.name.Equals("ALL_STRINGS"))
				{
					allStrings = e;
					break;
				}
			}
			// Without an ALL_STRINGS element the fretless and channel updates below are skipped.
			if (allStrings == null) return;

			// Fretless
			Setting settingVibrato = settings.getSettingWithName("Vibrato");
			Setting settingVibratoValue = settings.getSettingWithName("VibratoValue");
			Setting settingPitchRange = settings.getSettingWithName("PitchRange");
			// Fretless turns Vibrato off and locks both vibrato settings, and it unlocks
			// PitchRange. getMidiDescription then takes LIMIT_X from PitchRange because Vibrato is
			// disabled.
			if (settings.getIntValueOfSetting("Fretless") == 1)
			{
				settingVibrato.disabled = true;
				settingVibrato.intValue = 0;
				settingVibratoValue.disabled = true;
				settingPitchRange.disabled = false;
			}
			else
			{
				settingVibrato.disabled = false;
				settingVibratoValue.disabled = false;
				settingPitchRange.disabled = true;				
			}
			// update() is called after both branches so the displayed cells pick up the new
			// disabled and value state.
			settingVibrato.update();
			settingVibratoValue.update();
			settingPitchRange.update();

			// Update elements
			foreach (Element e in elementList)
			{
				// Not every element type has all of these channel settings, so each lookup may be
				// null and is checked before use.
				Setting settingChannel = e.settings.getSettingWithName("Channel");
				Setting settingNoteChannel = e.settings.getSettingWithName("NoteChannel");
				Setting settingCCChannel = e.settings.getSettingWithName("CCChannel");
				Setting settingPCChannel = e.settings.getSettingWithName("PCChannel");
				Setting settingPitchbendChannel = e.settings.getSettingWithName("PitchbendChannel");
				Setting settingScriptChannel = e.settings.getSettingWithName("ScriptChannel");
			
				// With MPE on, every per-element channel field is locked. With MPE off, all of
				// them are unlocked again.
				if (settings.getIntValueOfSetting("MPE") == 1)
				{
					if (settingChannel != null) settingChannel.disabled = true;
					if (settingNoteChannel != null) settingNoteChannel.disabled = true;
					if (settingCCChannel != null) settingCCChannel.disabled = true;
					if (settingPCChannel != null) settingPCChannel.disabled = true;
					if (settingPitchbendChannel != null) settingPitchbendChannel.disabled = true;
					if (settingScriptChannel != null) settingScriptChannel.disabled = true;
				}
				else
				{
					if (settingChannel != null) settingChannel.disabled = false;
					if (settingNoteChannel != null) settingNoteChannel.disabled = false;
					if (settingCCChannel != null) settingCCChannel.disabled = false;
					if (settingPCChannel != null) settingPCChannel.disabled = false;
					if (settingPitchbendChannel != null) settingPitchbendChannel.disabled = false;
					if (settingScriptChannel != null) settingScriptChannel.disabled = false;
				}

				if (settingChannel != null) settingChannel.update();
				if (settingNoteChannel != null) settingNoteChannel.update();
				if (settingCCChannel != null) settingCCChannel.update();
				if (settingPCChannel != null) settingPCChannel.update();
				if (settingPitchbendChannel != null) settingPitchbendChannel.update();
				if (settingScriptChannel != null) settingScriptChannel.update();
			}
		}

		/// <summary>
		/// Handles a changed setting from the module or any element. View-affecting checkboxes
		/// refresh the view and return. Edits on ALL_STRINGS are pushed to the strings, and edits
		/// on a single string clear the matching shared value.
		/// </summary>
		public override void settingDidChange(Setting setting)
		{
			// Call super
			base.settingDidChange(setting);

			// The setting's "Name" entry is what every branch below compares against.
			string name = (string)setting.dictionary["Name"];
			if (name.Equals("Expert"))
			{
				// Update the module view
				updateModuleView();
				// Expert also changes which elements are enabled, so the delegate is told that
				// module properties changed.
				if (moduleDelegate != null) moduleDelegate.modulePropertiesDidChange(this);
				return;
			}
			else if(setting.dictionary["Name"].Equals("Fretless"))
			{
				// Update the module view
				updateModuleView();
				return;
			}
			else if (setting.dictionary["Name"].Equals("MPE"))
			{
				// Update the module view
				updateModuleView();
				return;
			}

			// Get all strings handle
			Element allStrings = null;
			foreach (Element e in elementList)
			{
				if (e.name.Equals("ALL_STRINGS"))
				{
					allStrings = e;
					break;
				}
			}
			// With no ALL_STRINGS element there is nothing to propagate to or from.
			if (allStrings == null) return;

			// New value
			if (setting.settings.owner == allStrings)
			{
				// The raw string value is copied so that each string receives exactly the text
				// that ALL_STRINGS holds.
				string value = (string)setting.dictionary["Value"];
				int note = allStrings.settings.getIntValueOfSetting("Note"); // Base note of all string
				int tunning = allStrings.settings.getIntValueOfSetting("Tunning");

				// If tunning or note, update all string notes
				if (name.Equals("Tunning") || name.Equals("Note"))
				{
					// Note and Tunning are never copied directly. Each string's note is recomputed
					// from both values, so a string gets a different note for each position.
					updateNotesWithTuning(tunning, note);
				}
				else
				{
					// Update all strings
					foreach (Element e in elementList)
					{
						// Copies the setting by name to every STRING element. ALL_STRINGS itself
						// is excluded both by the owner check and by its name prefix.
						if ((e != setting.settings.owner) && (e.name.IndexOf("STRING") == 0))
						{
							e.settings.setValueOfSetting(name, value);
						}
					}
				}
			}
			// If the string changed, modify the all strings setting to none
			else if (setting.settings.owner.GetType().IsSubclassOf(typeof(Element)))
			{
				// A single string now differs from the shared value, so ALL_STRINGS shows an empty
				// value for it. Note and Tunning are cleared together because either edit breaks
				// the tuning pattern that they describe jointly.
				if (((Element)setting.settings.owner).name.IndexOf("STRING") == 0)
				{
					// If note or tunning value is changed, we need to do that
					if (name.Equals("Note") || name.Equals("Tunning"))
					{
						allStrings.settings.setValueOfSetting("Note", "");
						allStrings.settings.setValueOfSetting("Tunning", "");
					}
					else
					{
						allStrings.settings.setValueOfSetting(name, "");
					}
				}
			}
		}

		// Module meta data
		private byte[] GRAND_FRETBOARD_VERSION = new byte[] { 3 };
		/// <summary>
		/// The revision and the version below are stamped into the instrument header by
		/// getMidiDescription.
		/// </summary>
		private byte GRAND_FRETBOARD_REVISION = 1;

		/// <summary>
		/// Each geometry array has one entry per entry in GRAND_FRETBOARD_VERSION and is read at
		/// versionIndex. All sizes are in millimetres.
		/// </summary>
		private byte[] GRAND_FRETBOARD_STRING_NBR = new byte[] { 6 };
		private double[] GRAND_FRETBOARD_STRING_WIDTH_MM = new double[] { 237.5f };
		private double[] GRAND_FRETBOARD_STRING_HEIGHT_MM = new double[] { 3f };
		private double[] GRAND_FRETBOARD_STRING_PITCH_MM = new double[] { 12.0f };
		private double[] GRAND_FRETBOARD_STRING_BORDER_SIZE_X_MM = new double[] { 9.5f };
		private double[] GRAND_FRETBOARD_STRING_BORDER_SIZE_Y_MM = new double[] { 13.5f };
		private double[] GRAND_FRETBOARD_STRING_TOUCH_MARGIN_Y_MM = new double[] { 3.0f };

		/// <summary>
		/// initModule draws FRET_NBR + 1 fret bars, so 14 bars for 13 frets.
		/// </summary>
		private byte[] GRAND_FRETBOARD_FRET_NBR = new byte[] { 13 };
		private double[] GRAND_FRETBOARD_FRET_WIDTH_MM = new double[] { 2.0f };
		private double[] GRAND_FRETBOARD_FRET_SMALL_HEIGHT_MM = new double[] { 60.0f };
		private double[] GRAND_FRETBOARD_FRET_BIG_HEIGHT_MM = new double[] { 72.0f };
		/// <summary>
		/// The bars are placed at 2.5 + i * 18.81, so the last bar (i = 13) sits at 247.03.
		/// </summary>
		private double[] GRAND_FRETBOARD_FRET_PITCH_MM = new double[] { 18.81 };
		private double[] GRAND_FRETBOARD_FRET_BORDER_SIZE_X_MM = new double[] { 2.5f };
		private double[] GRAND_FRETBOARD_FRET_SMALL_BORDER_SIZE_Y_MM = new double[] { 15.0f };
		private double[] GRAND_FRETBOARD_FRET_BIG_BORDER_SIZE_Y_MM = new double[] { 9.0f };

		/// <summary>
		/// Octave and function buttons share this 14 by 14 size.
		/// </summary>
		private double[] GRAND_FRETBOARD_BUTTON_WIDTH_MM = new double[] { 14.0f };
		private double[] GRAND_FRETBOARD_BUTTON_HEIGHT_MM = new double[] { 14.0f };

		private byte[] GRAND_FRETBOARD_OCTAVE_BUTTON_NBR = new byte[] { 2 };
		/// <summary>
		/// Both button columns start at x 253.35, to the right of the strings, which end at 9.5 +
		/// 237.5 = 247.
		/// </summary>
		private double[] GRAND_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_X_MM = new double[] { 253.35 };
		private double[] GRAND_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_Y_MM = new double[] { 48.0f };
		private double[] GRAND_FRETBOARD_OCTAVE_BUTTON_PITCH_MM = new double[] { 20.0f };

		/// <summary>
		/// The function buttons sit at y 8 and 28, above the octave buttons at y 48 and 68.
		/// </summary>
		private byte[] GRAND_FRETBOARD_FUNCTION_BUTTON_NBR = new byte[] { 2 };
		private double[] GRAND_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_X_MM = new double[] { 253.35 };
		private double[] GRAND_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = new double[] { 8.0f };
		private double[] GRAND_FRETBOARD_FUNCTION_BUTTON_PITCH_MM = new double[] { 20.0f };

		/// <summary>
		/// Builds no settings or elements.
		/// </summary>
		public GrandFretboard()
		{
		}

		// Override constructor
		public GrandFretboard(int type, int version, int options) : base(type, version, options)
		{
			// Initialize module meta data
			revision = GRAND_FRETBOARD_REVISION;

			// versionIndex stays -1 unless the requested version is listed in
			// GRAND_FRETBOARD_VERSION.
			versionIndex = -1;

			// Check module meta data
			for (int i = 0; i < GRAND_FRETBOARD_VERSION.Length; ++i)
			{
				if (version == GRAND_FRETBOARD_VERSION[i]) versionIndex = i;
			}

			// The override of initModule reads every geometry array at versionIndex, so it runs
			// only when a version matched.
			if (versionIndex != -1)
			{
				// Initialize module
				initModule();
			}
			else
			{
				// Invalid version, do not initialize module elements
				invalid = true;
				// An unknown version gets only the base initialization and is flagged invalid.
				// updateModuleView then returns at once for it.
				base.initModule();
			}
		}

		/// <summary>
		/// size duplicates table.Length and is the modulus used when stepping through the
		/// intervals.
		/// </summary>
		struct TUNING
		{
			public int size;
		 	public byte[] table;
		}

		public override string title
		{
			get
			{
				return "Pro Grand Fretboard";
			}
		}

		public override int slotNbr
		{
			get
			{
				return 3;
			}
		}

		public override string summary
		{
			get
			{
				return "With Grand Fretboard, you can play guitar or any strings instrument like never. The module has 6 strings and 14 frets plus octave +/- buttons and 2 configurables buttons. The strings can be tuned all together or individually. Vibrato and bending are switchable depending on the musician's intention.";
			}
		}

		/// <summary>
		/// Red is also the only color offered without full privileges, so the default is always
		/// selectable.
		/// </summary>
		public override int defaultColor
		{
			get
			{
				return getColorIdWithName("Red");
			}
		}

		/// <summary>
		/// Replaces the choices of the Color combobox. Each value is a color id turned into a
		/// string, and each label is the color name. The Color setting must already exist, which
		/// initModule ensures before calling this.
		/// </summary>
		public override void setFullPrivileges(bool value)
		{
			string[] notFullColors = { "Red" };
			string[] fullColors = { "Blue", "Red", "Purple", "Yellow", "Pink", "Green" };
			_fullPrivileges = value;

			if (_fullPrivileges)
			{
				List<string> colorValues = new List<string>();
				foreach (string color in fullColors)
				{
					string colorValue = Utils.stringFromInteger(getColorIdWithName(color));
					colorValues.Add(colorValue);
				}

				// Colors
				settings.setValuesOfSetting("Color", colorValues.ToArray(), fullColors);
			}
			else
			{
				List<string> colorValues = new List<string>();
				foreach (string color in notFullColors)
				{
					string colorValue = Utils.stringFromInteger(getColorIdWithName(color));
					colorValues.Add(colorValue);
				}

				// Colors
				settings.setValuesOfSetting("Color", colorValues.ToArray(), notFullColors);
			}
		}

		/// <summary>
		/// The position in this list fixes each element's name and id: initModule assigns elementId
		/// = position + 1 and reads the name back by that index. Elements must therefore be created
		/// in exactly this order. ALL_STRINGS is not listed and gets no elementId.
		/// </summary>
		protected override MidiStructureComponent[] getMidiStructure()
		{
			// Initialize the element structure
			return new MidiStructureComponent[] {
				new MidiStructureComponent(6, "STRING1"), // String 1
				new MidiStructureComponent(6, "STRING2"), // String 2
				new MidiStructureComponent(6, "STRING3"), // String 3
				new MidiStructureComponent(6, "STRING4"), // String 4
				new MidiStructureComponent(6, "STRING5"), // String 5
				new MidiStructureComponent(6, "STRING6"), // String 6
				new MidiStructureComponent(4, "OCTAVE-"), // Octave -
				new MidiStructureComponent(4, "OCTAVE+"), // Octave +
				new MidiStructureComponent(2, "BUTTON1"), // Button 1
				new MidiStructureComponent(2, "BUTTON2"), // Button 2
				new MidiStructureComponent(9, "INIT_SCRIPT"), // Init Script,
			};
		}

		/// <summary>
		/// Builds the module settings, then the elements, in the order getMidiStructure requires:
		/// strings 1 to 6, octave buttons 7 and 8, function pads 9 and 10, and the init script 11.
		/// Decoration and ALL_STRINGS are added between them without ids.
		/// </summary>
		protected override void initModule()
		{
			int initialTunning = 0;
			// First string note. Through updateNotesWithTuning it yields 40, 45, 50, 55, 59 and 64
			// across the six strings.
			int initialNote = 40;
		
			int initialNoteChannel = 2;
			int initialVelocityMin = 1;
			int initialVelocityMax = 127;

			// Both sliders run to 8192. getMidiDescription and loadMidiData exchange their max
			// values through LIMIT_X and LIMIT_Y.
			int initialVibratoValue = 1024;
			int initialBendingValue = 800;
			int initialPitchbendRange = 24;

			int initialButtonNote = 0;
			int initialButtonCC = 0;
			int initialButtonPC = 0;

			// Used as the lower velocity value of the strings. The function pads use
			// initialHighPressure for both bounds.
			int initialLowPressure = 50;
			int initialHighPressure = 127;
			
			string[] dynamicTypes = { "Low", "High" };

			string[] mpeChannelModes = { "1-16", "1-8", "9-16" };
			string[] mpeChannelModeValues = { "1-16", "1-8", "9-16" };

			string[] tunningNamesStandard = { "Guitar" };
			string[] tunningValuesStandard = { "0" };

			string[] pitchbendRanges = { "12", "24", "48", "96" };
			string[] pitchbendNames = { "12 semitones", "24 semitones", "48 semitones", "96 semitones" };

			string[] aftertouchTypes = { "Polyphonic", "Channel" };

			// Color module setting
			Setting colorSetting = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
			// The single Unknown choice is a placeholder that setFullPrivileges replaces right
			// after.
			settings.addSetting(colorSetting);

			// Update module with full privileges flag
			setFullPrivileges(fullPrivileges);
			
			// Locked
			Setting lockedSetting = new SettingCellCheckbox("ReadOnly", "Locked", 0);
			settings.addSetting(lockedSetting);

			// Fretless
			Setting fretlessSetting = new SettingCellCheckbox("Fretless", "Fretless", 1);
			// Fretless and MPE start checked, while Vibrato, Bending, Aftertouch and Expert start
			// unchecked.
			settings.addSetting(fretlessSetting);

			// Vibrato
			Setting vibratoSetting = new SettingCellCheckbox("Vibrato", "Vibrato", 0);
			settings.addSetting(vibratoSetting);

			// Bending
			Setting bendingSetting = new SettingCellCheckbox("Bending", "Bending", 0);
			settings.addSetting(bendingSetting);

			// Polyphonic Aftertouch
			Setting aftertouchSetting = new SettingCellCheckbox("Aftertouch", "Aftertouch", 0);
			settings.addSetting(aftertouchSetting);

			// MPE
			Setting mpeSetting = new SettingCellCheckbox("MPE", "MPE", 1);
			settings.addSetting(mpeSetting);

			// Expert
			Setting expertSetting = new SettingCellCheckbox("Expert", "Custom mapping", 0);
			// Expert, labelled "Custom mapping", switches editing between ALL_STRINGS and the
			// individual strings in updateModuleView.
			settings.addSetting(expertSetting);

			// Advanced Broder
			Setting advancedSetting = new SettingCellCategory("Advanced", "Advanced settings");
			settings.addSetting(advancedSetting);

			// Dynamic type
			Setting dynamicTypeSetting = new SettingCellCombobox("Dynamic", "Pressure range", dynamicTypes, dynamicTypes, "Low");
			// The Low or High choice here picks between DYNAMIC_STRING/PAD_LOW and HIGH when
			// getMidiDescription runs, and loadMidiData reads it back from the first string.
			advancedSetting.addSetting(dynamicTypeSetting);
			
			// MPE Channels
			Setting mpeChannelModeSetting = new SettingCellCombobox("MpeChannels", "MPE Channels", mpeChannelModes, mpeChannelModeValues, "1-16");
			advancedSetting.addSetting(mpeChannelModeSetting);

			// Aftertouch
			Setting aftertouchTypeSetting = new SettingCellCombobox("AftertouchType", "Aftertouch", aftertouchTypes, aftertouchTypes, aftertouchTypes[1]);
			advancedSetting.addSetting(aftertouchTypeSetting);

			// Vibrato
			Setting vibratoValueSetting = new SettingCellSlider("VibratoValue", "Vibrato", 8192, initialVibratoValue);
			// Only the slider's max value is written to the device, as LIMIT_X when Vibrato is
			// enabled.
			advancedSetting.addSetting(vibratoValueSetting);

			// Bending
			Setting bendingValueSetting = new SettingCellSlider("BendingValue", "Bending", 8192, initialBendingValue);
			advancedSetting.addSetting(bendingValueSetting);

			// Pitchbend range
			Setting settingPitchbendRange = new SettingCellCombobox("PitchRange", "Fretless PitchRange", pitchbendNames, pitchbendRanges, "24");
			// Holds the values as strings and shows the "semitones" labels. It is read as an int
			// for LIMIT_X while fretless.
			advancedSetting.addSetting(settingPitchbendRange);

			// Increments once per structured element, so that it stays equal to the element's
			// 1-based position in getMidiStructure.
			int elementIndex = 1;

			// Background decoration
			for (int i = 0; i < GRAND_FRETBOARD_FRET_NBR[versionIndex] + 1; ++i)
			{
				// Bars i = 0, 1 and 13 are tall (y 9, height 72), and the rest are short (y 15,
				// height 60). For example, bar 1 sits at x 2.5 + 18.81 = 21.31.
				Element e = new Element();
				Rect r = new Rect();
				r.X = GRAND_FRETBOARD_FRET_BORDER_SIZE_X_MM[versionIndex] + i * GRAND_FRETBOARD_FRET_PITCH_MM[versionIndex];
				r.Width = GRAND_FRETBOARD_FRET_WIDTH_MM[versionIndex];
				// The last condition selects the final bar, i equal to FRET_NBR.
				if ((i == 0) || (i == 1) || (i == (GRAND_FRETBOARD_FRET_NBR[versionIndex] - 0)))
				{
					r.Y = GRAND_FRETBOARD_FRET_BIG_BORDER_SIZE_Y_MM[versionIndex];
					r.Height = GRAND_FRETBOARD_FRET_BIG_HEIGHT_MM[versionIndex];
				}
				else
				{
					r.Y = GRAND_FRETBOARD_FRET_SMALL_BORDER_SIZE_Y_MM[versionIndex];
					r.Height = GRAND_FRETBOARD_FRET_SMALL_HEIGHT_MM[versionIndex];
				}
				e.dimensionMM = r;
				e.radiusMM = 1.5f;
				e.isColorizable = true;
				addBackgroundElement(e);
			}

			// Strings
			for (int i = 0; i < GRAND_FRETBOARD_STRING_NBR[versionIndex]; ++i)
			{
				// Strings start at note 0 and get their real notes from updateNotesWithTuning once
				// ALL_STRINGS exists. Mode is preset to Fretless but not editable here, because
				// getMidiDescription sets it from the module checkbox.
				ElementString es = new ElementString(new StringOptions
				{
					noteChannel = { value = initialNoteChannel },
					note = { value = initialButtonNote },
					noteVelocity = { limitMin = initialVelocityMin, limitMax = initialVelocityMax, valueMin = initialLowPressure, valueMax = initialVelocityMax },
					fretNbr = { value = GRAND_FRETBOARD_FRET_NBR[versionIndex] },
					mode = { value = "Fretless", enable = false }
				});

				// Names and ids come from getMidiStructure, so string i becomes "STRING" followed
				// by i + 1.
				es.name = getMidiStructure()[elementIndex - 1].name;
				es.elementId = elementIndex++;
				es.layerNbr = 1;
				es.z = 0;
				es.depth = 30;

				Rect dimension = new Rect();

				// Dimension of the elements
				dimension.X = GRAND_FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];
				// Strings are 12 mm apart: string 1 at y 13.5 and string 6 at y 73.5.
				dimension.Y = GRAND_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex] + i * GRAND_FRETBOARD_STRING_PITCH_MM[versionIndex];
				dimension.Width = GRAND_FRETBOARD_STRING_WIDTH_MM[versionIndex];
				dimension.Height = GRAND_FRETBOARD_STRING_HEIGHT_MM[versionIndex];
				es.dimensionMM = dimension;

				// Touch area of the element
				dimension.X = GRAND_FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex] - 6.5f;
				dimension.Y = GRAND_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex] - GRAND_FRETBOARD_STRING_TOUCH_MARGIN_Y_MM[versionIndex] + i * GRAND_FRETBOARD_STRING_PITCH_MM[versionIndex];
				dimension.Width = GRAND_FRETBOARD_STRING_WIDTH_MM[versionIndex] + 6.5f;
				dimension.Height = GRAND_FRETBOARD_STRING_HEIGHT_MM[versionIndex] + (2 * GRAND_FRETBOARD_STRING_TOUCH_MARGIN_Y_MM[versionIndex]);
				es.touchAreaMM = dimension;
				
				// Other parameters
				es.radiusMM = 1.5f;
				es.isColorizable = true;
				// Disabled by default to match Expert off. updateModuleView toggles this flag.
				es.disabled = true;

				addElement(es);
			}

			// General settings
			ElementString stringsElement = new ElementString(new StringOptions
			{
				note = { value = initialNote },
				noteChannel = { value = initialNoteChannel },
				noteVelocity = { limitMin = initialVelocityMin, limitMax = initialVelocityMax, valueMin = initialLowPressure, valueMax = initialVelocityMax }
			});
			// ALL_STRINGS covers the string area: x 9.5, y 13.5, width 237.5 and height 90 - 27 =
			// 63. It is invisible and only carries the shared settings.
			Rect stringsDimension = new Rect();
			stringsDimension.X = GRAND_FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];

			stringsDimension.Y = GRAND_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex];
			stringsDimension.Width = GRAND_FRETBOARD_STRING_WIDTH_MM[versionIndex];
			stringsDimension.Height = 90 - 2 * GRAND_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex];
			stringsElement.dimensionMM = stringsDimension;
			stringsElement.name = "ALL_STRINGS";
			stringsElement.radiusMM = 1.5f;
			stringsElement.isColorizable = false;
			stringsElement.invisible = true;
			stringsElement.disabled = false;
			addElement(stringsElement);

			// Insert tunning and note settings
			Setting stringsNoteSetting = stringsElement.settings.getSettingWithName("Note");
			// The Tunning combobox is inserted directly after Note so the two appear together. Its
			// value "0" is index 0 of tuningTable.
			stringsNoteSetting.dictionary["Title"] = "First note";
			Setting stringsTunningSetting = new SettingCellCombobox("Tunning", "Tunning", tunningNamesStandard, tunningValuesStandard, "0");
			// The following updateNotesWithTuning call needs both ALL_STRINGS' Tunning and the six
			// STRING elements already added, so it runs after both.
			stringsElement.settings.addSettingAfter(stringsTunningSetting, stringsNoteSetting);

			// Update first note, tunning and notes of strings
			updateNotesWithTuning(initialTunning, initialNote);

			// Octave buttons
			for (int i = 0; i < GRAND_FRETBOARD_OCTAVE_BUTTON_NBR[versionIndex]; ++i)
			{
				// Octave buttons get their scripts in getMidiDescription, not here. They are
				// excluded from backup and start disabled.
				ElementButton octave = new ElementButton(null);
				octave.name = getMidiStructure()[elementIndex - 1].name;
				octave.elementId = elementIndex++;
				octave.layerNbr = 1;
				octave.z = 0;
				octave.depth = 40;

				Rect dimension = new Rect();

				// Dimension of the elements
				dimension.X = GRAND_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_X_MM[versionIndex];
				// OCTAVE- is at y 48 and OCTAVE+ at y 68.
				dimension.Y = GRAND_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex] + i * GRAND_FRETBOARD_OCTAVE_BUTTON_PITCH_MM[versionIndex];
				dimension.Width = GRAND_FRETBOARD_BUTTON_WIDTH_MM[versionIndex];
				dimension.Height = GRAND_FRETBOARD_BUTTON_HEIGHT_MM[versionIndex];
				octave.dimensionMM = dimension;

				// Touch area of the element
				octave.touchAreaMM = dimension;

				// Other parameters
				octave.radiusMM = 3.0f;
				octave.isColorizable = true;
				octave.noBackup = true;
				octave.disabled = true;

				addElement(octave);

				// i == 0 is OCTAVE- because that is the order in getMidiStructure. It gets an 8 by
				// 2 bar, while OCTAVE+ gets a 2 by 8 bar plus an 8 by 2 bar forming a plus sign.
				if (i == 0)
				{
					// Minus sign on OCTAVE-
					Element sign = new Element();
					Rect signDimension = new Rect();
					signDimension.Width = 8;
					signDimension.Height = 2;
					// Centres the sign on the button: x = 253.35 + 7 - 4 = 256.35 and y = 48 + 7 -
					// 1 = 54.
					signDimension.X = octave.dimensionMM.X + octave.dimensionMM.Width / 2 - signDimension.Width / 2;
					signDimension.Y = octave.dimensionMM.Y + octave.dimensionMM.Height / 2 - signDimension.Height / 2;
					sign.dimensionMM = signDimension;
					sign.radiusMM = 1;
					sign.layerNbr = 2;
					sign.isColorizable = false;
					addBackgroundElement(sign);
				}
				else
				{
					// Plus sign on OCTAVE+, vertical bar
					Element sign = new Element();
					Rect signDimension = new Rect();
					signDimension.Width = 2;
					signDimension.Height = 8;
					signDimension.X = octave.dimensionMM.X + octave.dimensionMM.Width / 2 - signDimension.Width / 2;
					signDimension.Y = octave.dimensionMM.Y + octave.dimensionMM.Height / 2 - signDimension.Height / 2;
					sign.layerNbr = 2;
					sign.radiusMM = 1;
					sign.dimensionMM = signDimension;
					sign.isColorizable = false;
					addBackgroundElement(sign);

					// Horizontal bar
					sign = new Element();
					signDimension = new Rect();
					signDimension.Width = 8;
					signDimension.Height = 2;
					signDimension.X = octave.dimensionMM.X + octave.dimensionMM.Width / 2 - signDimension.Width / 2;
					signDimension.Y = octave.dimensionMM.Y + octave.dimensionMM.Height / 2 - signDimension.Height / 2;
					sign.layerNbr = 2;
					sign.radiusMM = 1;
					sign.dimensionMM = signDimension;
					sign.isColorizable = false;
					addBackgroundElement(sign);
				}
			}

			// Function buttons
			for (int i = 0; i < GRAND_FRETBOARD_FUNCTION_BUTTON_NBR[versionIndex]; ++i)
			{
				// Pad 0 is set to toggle fretless and pad 1 to toggle bending. The post-increments
				// give pad 0 note, CC and PC 0, and pad 1 gets 1.
				PadOptions options = new PadOptions();
				if (i == 0) options.function.value = "Fretless on/off";
				else options.function.value = "Bending on/off";
				options.note.value = initialButtonNote++;
				options.noteChannel.value = initialNoteChannel;
				options.noteVelocity.limitMin = initialVelocityMin;
				options.noteVelocity.limitMax = initialVelocityMax;
				options.noteVelocity.valueMin = initialHighPressure;
				options.noteVelocity.valueMax = initialHighPressure;
				options.noteVelocity.enable = false;
				options.cc.value = initialButtonCC++;
				options.ccChannel.value = initialNoteChannel;
				options.ccRange.limitMin = 0;
				options.ccRange.limitMax = 127;
				options.ccRange.valueMin = 0;
				options.ccRange.valueMax = 127;
				options.ccDirection.value = "Natural";
				options.pc.value = initialButtonPC++;
				options.pcChannel.value = initialNoteChannel;
				options.pitchbendChannel.value = initialNoteChannel;
				options.pitchbendRange.limitMax = 8192;
				options.pitchbendRange.valueMax = 8192;
				options.pitchbendDirection.value = "Up";
				// Script targets are written as "c" followed by the numeric element type, the same
				// prefix used in every generated script.
				options.scriptTarget.value = "c" + (int)Element.ELEMENTS.ELEMENT_STRING;

				// Editable Channels
				options.scriptChannel.enable = true;
				// Script channel values are 2 for pad 0 and 3 for pad 1.
				options.scriptChannelValue.value = (initialNoteChannel + i);

				// Editable Effects
				options.scriptVibrato.enable = true;
				options.scriptBending.enable = true;
				options.scriptPolyAftertouch.enable = true;
				options.scriptChannelAftertouch.enable = true;
				// Builds "c<type>.<LIMIT_X>=24;c<type>.<FRETLESS>^1;", which sets LIMIT_X to the
				// initial pitchbend range together with the FRETLESS parameter.
				options.scriptFretless.value = "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X + "=" + (initialPitchbendRange) + ";" +
                                                "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_FRETLESS + "^1;";
				options.scriptFretless.enable = true;
				
				ElementPad pad = new ElementPad(options);
				pad.name = getMidiStructure()[elementIndex - 1].name;
				pad.elementId = elementIndex++;
				pad.layerNbr = 1;
				pad.z = 0;
				pad.depth = 40;

				// Dimension of the elements
				Rect dimension = new Rect();
				dimension.X = GRAND_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex];
				dimension.Y = GRAND_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_Y_MM[versionIndex] + i * GRAND_FRETBOARD_FUNCTION_BUTTON_PITCH_MM[versionIndex];
				dimension.Width = GRAND_FRETBOARD_BUTTON_WIDTH_MM[versionIndex];
				dimension.Height = GRAND_FRETBOARD_BUTTON_HEIGHT_MM[versionIndex];
				pad.dimensionMM = dimension;

				// Touch area of the element
				pad.touchAreaMM = dimension;

				// Other parameters
				pad.radiusMM = 3.0f;
				pad.isColorizable = true;
				pad.disabled = false;

				addElement(pad);
			}

			// Init script special element
			ElementScript initScript = new ElementScript(null);
			initScript.name = getMidiStructure()[elementIndex - 1].name;
			initScript.elementId = elementIndex++;
			initScript.disabled = true;
			initScript.noBackup = true;
			addElement(initScript);
		}

		/// <summary>
		/// Refreshes element scripts and settings from module settings, serializes through the base
		/// class, then overwrites the instrument header at the start of the buffer. Returns null if
		/// ALL_STRINGS is missing or the base returns null.
		/// </summary>
		public override byte[] getMidiDescription()
		{
			// Get all strings handle
			Element allStrings = null;
			foreach (Element e in elementList)
			{
				if (e.name.Equals("ALL_STRINGS"))
				{
					allStrings = e;
					break;
				}
			}
			if (allStrings == null) return null;

			// Update octave buttons
			foreach (Element e in elementList)
			{
				// Both octave buttons write a START_X adjustment of 12, subtracting for OCTAVE-
				// and adding for OCTAVE+.
				if(e.name.IndexOf("OCTAVE-") == 0)
				{
					ElementButton button = (ElementButton)e;
					button.script = "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_X + "-12;";
				}
				else if (e.name.IndexOf("OCTAVE+") == 0)
				{
					ElementButton button = (ElementButton)e;
					button.script = "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_X + "+12;";
				}
				else if (e.name.IndexOf("BUTTON") == 0)
				{
					// Every element named BUTTON* is cast to ElementPad, as initModule creates it.
					ElementPad pad = (ElementPad)e;

					// Update note velocity max for low and high settings
					if(settings.getValueOfSetting("Dynamic").Equals("Low"))
					{
						// Only the max of the pad's Dynamic setting changes with the module's Low
						// or High choice.
						pad.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_LOW);
					}
					else
					{
						pad.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_HIGH);
					}
					pad.settings.setValueOfSetting("AftertouchType", settings.getValueOfSetting("AftertouchType"));
				}
			}

			// Update strings
			foreach (Element e in elementList)
			{
				// ALL_STRINGS does not start with "STRING", so only the six real strings are
				// updated here.
				if (e.name.IndexOf("STRING") == 0)
				{
					ElementString es = (ElementString)e;

					// Update note velocity max for low and high settings
					if(settings.getValueOfSetting("Dynamic").Equals("Low"))
					{
						es.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_STRING_LOW);
					}
					else
					{
						es.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_STRING_HIGH);
					}
					// The string Mode text is what loadMidiData reads back to restore the Fretless
					// checkbox.
					if (settings.getIntValueOfSetting("Fretless") == 1)
					{
						es.settings.setValueOfSetting("Mode", "Fretless");
					}
					else
					{
						es.settings.setValueOfSetting("Mode", "Fretted");
					}
				}
				else if (e.name.IndexOf("INIT_SCRIPT") == 0) // Special init script element
				{
					// Builds statements of the form "c<type>.<param>=<value>;": first LIMIT_X,
					// then LIMIT_Y, then "=1" flags for vibrato, bending and one aftertouch type.
					// loadMidiData parses exactly this layout.
					ElementScript initScript = (ElementScript)e;
					string script = "";
					int value;
					// This relies on the disabled flag set by updateModuleView: Fretless on
					// disables Vibrato, so LIMIT_X then carries PitchRange instead of the vibrato
					// maximum.
					if (!settings.getSettingWithName("Vibrato").disabled)
					{
						value = (int)settings.getMaxValueOfSetting("VibratoValue");
					}
					else
					{
						value = settings.getIntValueOfSetting("PitchRange");
					}
					script = script + "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X + "=" + value + ";";
					value = (int)settings.getMaxValueOfSetting("BendingValue");
					script = script + "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_Y + "=" + value + ";";
					// Vibrato, Bending and Aftertouch add statements only when checked. The loader
					// resets these flags to 0 first, so an absent statement reads back as off.
					if (settings.getIntValueOfSetting("Vibrato") == 1)
					{
						script = script + "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X + "=1;";
					}
					if (settings.getIntValueOfSetting("Bending") == 1)
					{
						script = script + "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y + "=1;";
					}
					if (settings.getIntValueOfSetting("Aftertouch") == 1)
					{
						if (settings.getValueOfSetting("AftertouchType").Equals("Polyphonic"))
						{
							script = script + "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH + "=1;";
						}
						else
						{
							script = script + "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH + "=1;";
						}
					}
					initScript.script = script;
				}
			}

			// Build binary with previous settings
			byte[] binaryBuffer = base.getMidiDescription();
			// The script and setting updates above must come before this call. The header patch
			// below then overwrites the first bytes of its result.
			if (binaryBuffer == null) return null;

			// Update the header
			MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(binaryBuffer, 0, typeof(MidiObject.InstrumentData));
			// versionIndex must be valid here, because the version byte is read from
			// GRAND_FRETBOARD_VERSION at that index.
			instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_GRAND_FRETBOARD;
			instrumentData.instrumentHeader.midiHeader.version = GRAND_FRETBOARD_VERSION[versionIndex];
			instrumentData.revision = GRAND_FRETBOARD_REVISION;
			instrumentData.instrumentHeader.color = (byte)color;
			instrumentData.options = (byte)moduleOptions;
			instrumentData.tagPosition = (byte)tagPosition;
			
			// MPE
			if (settings.getIntValueOfSetting("MPE") == 1)
			{
				// Channel ranges are encoded as MPE_BEGIN for 1-8, MPE_END for 9-16, and neither
				// bit for 1-16. loadMidiData decodes the same three cases.
				instrumentData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE; // MPE is enabled
				if (settings.getValueOfSetting("MpeChannels").Equals("1-8")) instrumentData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN; // Channels 1-8
				else if (settings.getValueOfSetting("MpeChannels").Equals("9-16")) instrumentData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END; // Channels 9-16
			}

			// Convert managed to unmanaged
			IntPtr unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
			Marshal.StructureToPtr(instrumentData, unmanagedPointer, true);
			Marshal.Copy(unmanagedPointer, binaryBuffer, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
			Marshal.FreeHGlobal(unmanagedPointer);

			return binaryBuffer;
		}

		/// <summary>
		/// Loads elements through the base class, then rebuilds module-level settings from what was
		/// loaded: MPE from header options, Dynamic and Fretless from the first string, effect
		/// flags from the init script, and the tuning, root note, channel and velocity from the six
		/// strings. Returns 0 on failure, otherwise the base result.
		/// </summary>
		public override int loadMidiData(byte[] midiData, int offset)
		{
			// Call super
			int result = base.loadMidiData(midiData, offset);
			// A base result of 0 means nothing was loaded, so no settings are derived.
			if (result == 0) return 0;

			// MPE
			MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));
			// The header is read from the same offset the base class loaded from.
			if ((instrumentData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE) != 0) // MPE is enabled
			{
				settings.setIntValueOfSetting("MPE", 1);
				if ((instrumentData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN) != 0) settings.setValueOfSetting("MpeChannels", "1-8"); // Channels 1-8
				else if ((instrumentData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END) != 0) settings.setValueOfSetting("MpeChannels", "9-16"); // Channels 9-16
				else settings.setValueOfSetting("MpeChannels", "1-16"); // MPE without zone (ALL)
			}
			else
			{
				settings.setIntValueOfSetting("MPE", 0);
			}

			// Get strings handle for tunning found by note handling
			Element stringsElement = null;
			foreach (Element e in elementList)
			{
				if (e.name.Equals("ALL_STRINGS"))
				{
					stringsElement = e;
					break;
				}
			}
			// Without ALL_STRINGS there is nowhere to store the derived values, and 0 is returned.
			if (stringsElement == null) return 0;

			// Slot n - 1 holds STRINGn. The tuning search below requires all six slots to be
			// filled.
			ElementString[] stringElementList = new ElementString[GRAND_FRETBOARD_STRING_NBR[versionIndex]];

			// Extract the type of tunning
			bool firstString = true;
			int rootNote = -1;
			int midiChannel = -1;

			// After the first string these hold its values. -1 marks that some string differs.
			int notePressureMin = -10000;
			int notePressureMax = 10000;
			
			foreach (Element e in elementList)
			{
				if (e.name.IndexOf("STRING") == 0)
				{
					// The text after "STRING" is parsed as the 1-based string number.
					int index = int.Parse(e.name.Substring(6));
					ElementString elementString = (ElementString)e;
					stringElementList[index-1] = elementString;

					// The first string met in elementList is the reference for channel and
					// velocity. It alone decides the module's Dynamic choice (its max equal to
					// DYNAMIC_STRING_LOW means Low) and the Fretless checkbox (Mode "Fretted"
					// means off).
					if (firstString)
					{
						firstString = false;
						midiChannel = e.settings.getIntValueOfSetting("NoteChannel");
						notePressureMin = (int)e.settings.getMinValueOfSetting("NoteVelocity");
						notePressureMax = (int)e.settings.getMaxValueOfSetting("NoteVelocity");

						// Dynamic range
						if (e.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_STRING_LOW) settings.setValueOfSetting("Dynamic", "Low");
						else settings.setValueOfSetting("Dynamic", "High");

						// Fretless mode
						if (e.settings.getValueOfSetting("Mode").Equals("Fretted")) settings.setIntValueOfSetting("Fretless", 0);
						else settings.setIntValueOfSetting("Fretless", 1);
					}
					else
					{
						// Extract midi channel
						if(e.settings.getIntValueOfSetting("NoteChannel") != midiChannel)
						{
							// Once any string differs, the shared channel is marked unknown as -1.
							midiChannel = -1;
						}

						// Extract note minimum pressure
						if((int)e.settings.getMinValueOfSetting("NoteVelocity") != notePressureMin)
						{
							notePressureMin = -1;
						}

						// Extract note maximum pressure
						if((int)e.settings.getMaxValueOfSetting("NoteVelocity") != notePressureMax)
						{
							notePressureMax = -1;
						}
					}
				}
				else if (e.name.IndexOf("INIT_SCRIPT") == 0)
				{
					// Effect flags are cleared first, so only statements present in the script
					// turn them back on. An empty script leaves all three off.
					ElementScript elementScript = (ElementScript)e;
					settings.setIntValueOfSetting("Vibrato", 0);
					settings.setIntValueOfSetting("Bending", 0);
					settings.setIntValueOfSetting("Aftertouch", 0);

					string originalScript = elementScript.script;
					int index;

					// Script's values
					byte[] val = System.Text.Encoding.UTF8.GetBytes(originalScript);
					// Parses statements "c<type>.<param><op><digits>;": skip to '.', read the
					// decimal parameter id, skip one operator character, read digits when the
					// parameter carries a value, then skip past ';'.
					index = 0;
					while (originalScript.Length > 0)
					{
						int id = 0;
						// Skips the element part up to the '.' byte.
						while (index < originalScript.Length)
						{
							if (val[index] == 0x2E)
							{
								break;
							}
							++index;
						}
						// Steps over the '.', so the digits that follow form the parameter id.
						++index;
						while (index < originalScript.Length)
						{
							if ((val[index] < 0x30) || (val[index] > 0x39))
							{
								break;
							}
							id *= 10;
							id += (val[index] - 0x30);
							++index;
						}
						// value accumulates decimal digits. For "=24;" it becomes 2, then 24.
						int value = 0;
						switch ((MidiObject.SCRIPT_PARAMETERS)id)
						{
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X:
								// Skips the operator character before the digits, for example '='.
								++index;
								while (index < originalScript.Length)
								{
									if ((val[index] < 0x30) || (val[index] > 0x39)) break;
									value *= 10;
									value += (val[index] - 0x30);
									++index;
								}
								// getMidiDescription writes LIMIT_X from PitchRange when fretless
								// (Vibrato disabled), else from VibratoValue. Fretless is already
								// read from the first string, which comes before this script.
								if (settings.getIntValueOfSetting("Fretless") == 1) settings.setIntValueOfSetting("PitchRange", value);
								else settings.setMaxValueOfSetting("VibratoValue", value);
							break;
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_X:
								++index;
								while (index < originalScript.Length)
								{
									if ((val[index] < 0x30) || (val[index] > 0x39)) break;
									value *= 10;
									value += (val[index] - 0x30);
									++index;
								}
								// START_X digits are stored as PitchRange.
								settings.setIntValueOfSetting("PitchRange", value);
							break;
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_Y:
								++index;
								while (index < originalScript.Length)
								{
									if ((val[index] < 0x30) || (val[index] > 0x39)) break;
									value *= 10;
									value += (val[index] - 0x30);
									++index;
								}
								// LIMIT_Y is written from the BendingValue max in
								// getMidiDescription, so it is restored there.
								settings.setMaxValueOfSetting("BendingValue", value);
							break;
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X:
								// The flags have no digits to read. The ';' skip below moves past
								// the rest of the statement.
								settings.setIntValueOfSetting("Vibrato", 1);
								break;
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y:
								settings.setIntValueOfSetting("Bending", 1);
								break;
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH:
								settings.setIntValueOfSetting("Aftertouch", 1);
								settings.setValueOfSetting("AftertouchType", "Polyphonic");
								break;
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH:
								settings.setIntValueOfSetting("Aftertouch", 1);
								settings.setValueOfSetting("AftertouchType", "Channel");
								break;
							default:
								break;
						}
						// Moves to the ';' that ends this statement, whatever remained unread.
						while (index < originalScript.Length)
						{
							if (val[index] == 0x3B)
							{
								break;
							}
							++index;
						}
						++index;
						// The loop ends after the last statement. A script ending in ';' stops
						// here once the index passes the end.
						if (index >= originalScript.Length)
						{
							break;
						}
					}
				}
			}

			// Find the tunning from the note table
			int currentTunning = 0;
			// The root note is STRING1's note. The search tries tuningTable entries in order until
			// one reproduces every gap between adjacent strings.
			rootNote = stringElementList[0].settings.getIntValueOfSetting("Note");
			while (true)
			{
				bool needUpdateTunning = false;

				for (int i = 1; i < GRAND_FRETBOARD_STRING_NBR[versionIndex]; ++i)
				{
					// Compute note from tunning
					int previousStringPitch = stringElementList[i-1].settings.getIntValueOfSetting("Note");
					int stringPitch = stringElementList[i].settings.getIntValueOfSetting("Note");
					// For tuning 0 the expected gaps are 5, 5, 5, 4, 5. Notes 40, 45, 50, 55, 59,
					// 64 all match, leaving tuning 0 and root 40.
					int computedPitch = previousStringPitch + tuningTable[currentTunning].table[(i-1) % tuningTable[currentTunning].size];

					// Compare the computed note and actual string note
					if (stringPitch != computedPitch)
					{
						// Change the current tunning value
						++currentTunning;
						// When no entry matches, Tunning and Note are both stored as -1. With a
						// single table entry, any mismatch ends here, for example a fifth string
						// at 60 instead of 59.
						if (currentTunning >= tuningTable.Length)
						{
							currentTunning = -1;
							rootNote = -1;
							break;
						}
						needUpdateTunning = true;
						break;
					}
				}

				// Each retry moves to a higher index, so the loop ends after at most one pass per
				// table entry.
				if (!needUpdateTunning) break;
			}

			// Global tunning
			stringsElement.settings.setIntValueOfSetting("Tunning", currentTunning);
			// Stores the derived tuning, root note and channel on ALL_STRINGS. A -1 in Tunning or
			// Note makes a later edit of only the other stop with the warning in
			// updateNotesWithTuning.
			stringsElement.settings.setIntValueOfSetting("Note", rootNote);
			stringsElement.settings.setIntValueOfSetting("NoteChannel", midiChannel);
			
			// If the min or max pressure isn't the same for all strings
			if((notePressureMin == -1) || (notePressureMax == -1))
			{
				// An empty value marks the strings' velocity ranges as differing, as
				// settingDidChange does when a single string is edited.
				stringsElement.settings.setValueOfSetting("NoteVelocity", "");
			}
			else
			{
				// All strings share one range, so ALL_STRINGS shows it.
				stringsElement.settings.setMinValueOfSetting("NoteVelocity", notePressureMin);
				stringsElement.settings.setMaxValueOfSetting("NoteVelocity", notePressureMax);
			}

			return result;
		}
	}
}
