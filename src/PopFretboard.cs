/*
 * Models a six-string fretboard module: six STRING elements, a hidden ALL_STRINGS element that
 * holds settings shared by every string, two octave buttons, two pads, a bubble, a rectangular XYZ
 * area and an INIT_SCRIPT element. The constructor chooses versionIndex, and every metric array is
 * read through that index while initModule builds the settings and elements. settingDidChange
 * copies edits made on ALL_STRINGS to each string, and blanks the ALL_STRINGS value when a single
 * string is edited. getMidiDescription writes module-level settings into the elements and into
 * script text before base serialization. loadMidiData reads them back and works out the shared
 * first note and tuning from the notes of the strings.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace editor
{
	/// <summary>
	/// Elements are found by name in every method. A name starting with "STRING" is a single
	/// string; "ALL_STRINGS" does not start with it, so the prefix test never matches the shared
	/// element.
	/// </summary>
	public class PopFretboard : Module
	{
		public override string title { get { return "Play Guitar"; } }
		public override int slotNbr { get { return 3; } }
		public override int tagPosition { get { return 3; } }
		public override string summary { get { return "6 strings, 8 frets to play guitar or bass, a bubble and an area to control effects. A play and a record button to launch and capture tracks."; } }
		/// <summary>
		/// The label resolves to the same color id that setFullPrivileges offers first in the Color
		/// combobox.
		/// </summary>
		public override int defaultColor { get { return getColorIdWithName("Pantone638C"); } }

		// METRICS
		private byte[] POP_FRETBOARD_VERSION = { 3 };
		/// <summary>
		/// Written into each description header as the revision byte and stored in the base
		/// revision by the constructor.
		/// </summary>
		private byte POP_FRETBOARD_REVISION = 1;

		// Strings
		private byte[] POP_FRETBOARD_STRING_NBR = { 6 };
		/// <summary>
		/// Each metric below is an array with one entry per supported version, read at
		/// versionIndex; with one entry each, a valid module always reads index 0.
		/// </summary>
		private double[] POP_FRETBOARD_STRING_WIDTH_MM = { 156.5 };
		private double[] POP_FRETBOARD_STRING_HEIGHT_MM = { 3 };
		private double[] POP_FRETBOARD_STRING_PITCH_MM = { 12 };
		private double[] POP_FRETBOARD_STRING_BORDER_SIZE_X_MM = { 47.06 };
		private double[] POP_FRETBOARD_STRING_BORDER_SIZE_Y_MM = { 13.5 };
		private double[] POP_FRETBOARD_STRING_TOUCH_MARGIN_Y_MM = { 3 };

		// Frets
		private byte[] POP_FRETBOARD_FRET_NBR = { 8 };
		private double[] POP_FRETBOARD_FRET_WIDTH_MM = { 2 };
		private double[] POP_FRETBOARD_FRET_SMALL_HEIGHT_MM = { 67 };
		private double[] POP_FRETBOARD_FRET_BIG_HEIGHT_MM = { 67 };
		private double[] POP_FRETBOARD_FRET_PITCH_MM = { 19.5 };
		private double[] POP_FRETBOARD_FRET_BORDER_SIZE_X_MM = { 66.06 };
		private double[] POP_FRETBOARD_FRET_SMALL_BORDER_SIZE_Y_MM = { 11.5 };
		private double[] POP_FRETBOARD_FRET_BIG_BORDER_SIZE_Y_MM = { 11.5 };

		// Buttons
		private double[] POP_FRETBOARD_BUTTON_WIDTH_MM = { 12 };
		private double[] POP_FRETBOARD_BUTTON_HEIGHT_MM = { 12 };

		// Octave Buttons
		private byte[] POP_FRETBOARD_OCTAVE_BUTTON_NBR = { 2 };
		private double[] POP_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_X_MM = { 6.78 };
		private double[] POP_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_Y_MM = { 12.02 };
		private double[] POP_FRETBOARD_OCTAVE_BUTTON_PITCH_MM = { 20 };

		// Function Buttons
		private byte[] POP_FRETBOARD_FUNCTION_BUTTON_NBR = { 2 };
		private double[] POP_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_X_MM = { 6.78 };
		private double[] POP_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = { 66.02 };
		private double[] POP_FRETBOARD_FUNCTION_BUTTON_PITCH_MM = { 20 };

		// Area bubble
		private double[] POP_FRETBOARD_BUBBLE_WIDTH_MM = { 18 };
		private double[] POP_FRETBOARD_BUBBLE_HEIGHT_MM = { 18 };
		private double[] POP_FRETBOARD_BUBBLE_BORDER_SIZE_X_MM = { 13.78 };
		private double[] POP_FRETBOARD_BUBBLE_BORDER_SIZE_Y_MM = { 36 };
		private double[] POP_FRETBOARD_BUBBLE_TOUCH_MARGIN_MM = { 3 };

		// Area Rectangular
		private double[] POP_FRETBOARD_AREA_WIDTH_MM = { 34 };
		private double[] POP_FRETBOARD_AREA_HEIGHT_MM = { 74 };
		private double[] POP_FRETBOARD_AREA_X_MM = { 218 };
		private double[] POP_FRETBOARD_AREA_Y_MM = { 8 };
		private double[] POP_FRETBOARD_AREA_TOUCH_MARGIN_MM = { 2 };
		// Area Rectangular background
		private double[] POP_FRETBOARD_AREA_BACKGROUND_X_MM = { 215 };
		private double[] POP_FRETBOARD_AREA_BACKGROUND_Y_MM = { 5 };
		private double[] POP_FRETBOARD_AREA_BACKGROUND_WIDTH_MM = { 40 };
		private double[] POP_FRETBOARD_AREA_BACKGROUND_HEIGHT_MM = { 80 };


		/// <summary>
		/// A tuning is a cycle of semitone steps between adjacent strings; size is the cycle
		/// length, used as a modulo so that more strings than steps would wrap round to the start
		/// of the table.
		/// </summary>
		struct TUNING
		{
			public int size;
			public byte[] table;
		}

		/// <summary>
		/// Steps from string 1 to string 6: four steps of 5 with a 4 between strings 4 and 5,
		/// giving five steps for six strings.
		/// </summary>
		static byte[] standardTuning = { 5, 5, 5, 4, 5 };
		/// <summary>
		/// The position in this array is the value stored in the "Tunning" combobox, so index 0
		/// pairs with the single "Guitar" choice that initModule creates.
		/// </summary>
		static TUNING[] tuningTable = {
			new TUNING() { size = standardTuning.Length, table = standardTuning }
		};



		/// <summary>
		/// Note of string n = startNote plus the first n-1 steps of the table. With startNote 40
		/// and standardTuning, STRING1..STRING6 get 40, 45, 50, 55, 59, 64.
		/// </summary>
		private void updateNotesWithTuning(int tuning, int startNote)
		{
			// -1 is what loadMidiData stores in Note and Tunning when no tuning table fits the
			// string notes, so editing one of them then warns instead of indexing tuningTable with
			// -1.
			if ((tuning == -1) || (startNote == -1))
			{
				MessageBox.Show("Please adjust both First note and Tuning parameters", "Warning", MessageBoxButton.OK);
				return;
			}

			// Find the tuning table
			TUNING tuningTableItem = tuningTable[tuning];

			// Update all the string elements Note value with this tuning table element
			foreach (Element element in elementList)
			{
				// Only the six single strings change; ALL_STRINGS keeps its own Note, which is the
				// first note.
				if (element.name.IndexOf("STRING") == 0)
				{
					int note = startNote;
					// The string number is the text after the six-letter prefix, so "STRING3"
					// gives 3.
					int stringNbr = int.Parse(element.name.Substring(6));
					// Sums table[0] through table[stringNbr-2]; for STRING1 the loop runs zero
					// times and the note stays startNote.
					for (int fret = 0; fret < stringNbr - 1; fret++)
						note += tuningTableItem.table[fret % tuningTableItem.size];

					// The Note setting is written through the element settings, so each string
					// holds its own note, which a later single-string edit can change.
					element.settings.setIntValueOfSetting("Note", note);
				}
			}
		}

		/// <summary>
		/// Syncs enabled states in the settings panel with the current module settings.
		/// getMidiDescription reads Vibrato.disabled, so this must run after Fretless changes for
		/// the right pitch range to be written.
		/// </summary>
		public override void updateModuleView()
		{
			// An invalid module was built by base.initModule only, so the settings and elements
			// looked up below may not exist.
			if (invalid)
				return;

			base.updateModuleView();

			// Update MPE associated channels
			Setting item = settings.getSettingWithName("MpeChannels");
			// The MPE channel range can be picked only while MPE is on.
			if (settings.getIntValueOfSetting("MPE") == 0)
				item.disabled = true;
			else
				item.disabled = false;
			item.update();

			// Expert mode
			int expert = settings.getIntValueOfSetting("Expert");
			// Expert (shown as "Custom mapping") switches between editing each string on its own
			// and editing all of them through ALL_STRINGS; only one of the two is enabled at a
			// time.
			foreach (Element element in elementList)
			{
				if (expert == 0)
				{
					if (element.name.IndexOf("STRING") == 0)
						element.disabled = true;
					else if (element.name.IndexOf("ALL_STRINGS") == 0)
						element.disabled = false;
				}
				else
				{
					if (element.name.IndexOf("STRING") == 0)
						element.disabled = false;
					else if (element.name.IndexOf("ALL_STRINGS") == 0)
						element.disabled = true;
				}
			}

			// Without the shared element the fretless and channel updates below are skipped.
			Element instrumentItem = null;
			foreach (Element element in elementList)
			{
				if (element.name.Equals("ALL_STRINGS"))
				{
					instrumentItem = element;
					break;
				}
			}

			if (instrumentItem == null)
				return;

			Setting vibrato = settings.getSettingWithName("Vibrato");
			Setting vibratoValue = settings.getSettingWithName("VibratoValue");
			Setting pitchRange = settings.getSettingWithName("PitchRange");
			// Fretless turns off vibrato and sets its value to 0, so getMidiDescription never
			// writes the vibrato flag for a fretless board. The fretless pitch range is the only
			// range that can be edited then.
			if (settings.getIntValueOfSetting("Fretless") == 1)
			{
				vibrato.disabled = true;
				vibrato.intValue = 0;
				vibratoValue.disabled = true;
				pitchRange.disabled = false;
			}
			else
			{
				vibrato.disabled = false;
				vibratoValue.disabled = false;
				pitchRange.disabled = true;
			}
			vibrato.update();
			vibratoValue.update();
			pitchRange.update();

			// Setting CC and channels editable or not
			foreach (Element element in elementList)
			{
				// Element types carry different channel settings, so each lookup may return null
				// and is checked before use.
				Setting channelItem = element.settings.getSettingWithName("Channel");
				Setting noteChannelItem = element.settings.getSettingWithName("NoteChannel");
				Setting ccChannelItem = element.settings.getSettingWithName("CCChannel");
				Setting pcChannelItem = element.settings.getSettingWithName("PCChannel");
				Setting pitchbendChannelItem = element.settings.getSettingWithName("PitchbendChannel");
				Setting scriptChannelItem = element.settings.getSettingWithName("ScriptChannel");

				// With MPE on, every channel setting of every element is locked, and it is
				// unlocked again when MPE is off.
				if (settings.getIntValueOfSetting("MPE") == 1)
				{
					if (channelItem != null) channelItem.disabled = true;
					if (noteChannelItem != null) noteChannelItem.disabled = true;
					if (ccChannelItem != null) ccChannelItem.disabled = true;
					if (pcChannelItem != null) pcChannelItem.disabled = true;
					if (pitchbendChannelItem != null) pitchbendChannelItem.disabled = true;
					if (scriptChannelItem != null) scriptChannelItem.disabled = true;
				}
				else
				{
					if (channelItem != null) channelItem.disabled = false;
					if (noteChannelItem != null) noteChannelItem.disabled = false;
					if (ccChannelItem != null) ccChannelItem.disabled = false;
					if (pcChannelItem != null) pcChannelItem.disabled = false;
					if (pitchbendChannelItem != null) pitchbendChannelItem.disabled = false;
					if (scriptChannelItem != null) scriptChannelItem.disabled = false;
				}

				// update is called in both cases so the panel shows the new disabled state.
				if (channelItem != null) channelItem.update();
				if (noteChannelItem != null) noteChannelItem.update();
				if (ccChannelItem != null) ccChannelItem.update();
				if (pcChannelItem != null) pcChannelItem.update();
				if (pitchbendChannelItem != null) pitchbendChannelItem.update();
				if (scriptChannelItem != null) scriptChannelItem.update();
			}
		}

		/// <summary>
		/// Handles a changed setting. Module toggles refresh the view; a change on ALL_STRINGS is
		/// fanned out to the strings; a change on one string blanks the matching ALL_STRINGS value
		/// so that it no longer claims a shared value.
		/// </summary>
		public override void settingDidChange(Setting setting)
		{
			// The base class handles the change first; the per-module steps below come after.
			base.settingDidChange(setting);

			// The setting's internal name from its dictionary, not the title shown to the user.
			string settingName = (string)setting.dictionary["Name"];

			if (settingName.Equals("Expert"))
			{
				updateModuleView();
				// Only Expert also notifies the delegate, since it changes which elements are
				// enabled.
				moduleDelegate?.modulePropertiesDidChange(this);
				return;
			}
			else if (setting.dictionary["Name"].Equals("Fretless"))
			{
				updateModuleView();
				return;
			}
			else if (setting.dictionary["Name"].Equals("MPE"))
			{
				updateModuleView();
				return;
			}

			// Each return above leaves the string settings untouched for these three module
			// toggles.
			Element instrument = null;
			foreach (Element element in elementList)
			{
				if (element.name.Equals("ALL_STRINGS"))
				{
					instrument = element;
					break;
				}
			}

			// Fail ?
			if (instrument == null)
				return;

			// The instrument has changed
			if (setting.settings.owner == instrument)
			{
				// The raw value text, copied below as it stands to every string setting that has
				// the same name.
				string settingValue = (string)(setting.dictionary["Value"]);

				// Find the instrument setting
				int note = instrument.settings.getIntValueOfSetting("Note");
				// "Tunning" holds the index into tuningTable chosen in the combobox.
				int tuning = instrument.settings.getIntValueOfSetting("Tunning");

				// Note and tuning are not copied as they stand: each string gets its own note
				// computed from them.
				if (settingName.Equals("Tunning") || settingName.Equals("Note"))
				{
					updateNotesWithTuning(tuning, note);
				}
				else
				{
					// Change id values for all elements
					foreach (Element element in elementList)
					{
						// Skipping the owner means only the six STRING elements receive the value,
						// for example a new NoteChannel applied to all strings at once.
						if ((element != setting.settings.owner) && (element.name.IndexOf("STRING") == 0))
							element.settings.setValueOfSetting(settingName, settingValue);
					}
				}
			}
			else if (setting.settings.owner.GetType().IsSubclassOf(typeof(Element)) && ((Element)setting.settings.owner).name.IndexOf("STRING") == 0)
			{
				// If note, tuning has changed, set overall element value to empty
				if (settingName.Equals("Note") || settingName.Equals("Tunning"))
				{
					// Editing one string's note breaks the tuning pattern, so both First note and
					// Tunning are blanked together.
					instrument.settings.setValueOfSetting("Note", "");
					instrument.settings.setValueOfSetting("Tunning", "");
				}
				else
					instrument.settings.setValueOfSetting(settingName, "");
			}
		}

		/// <summary>
		/// Pushes module-level settings into the elements, lets the base class serialize them, then
		/// patches the instrument header at the start of the result. Returns null if ALL_STRINGS is
		/// missing or the base class returns null.
		/// </summary>
		public override byte[] getMidiDescription()
		{
			// Find top instrument
			Element instrument = null;
			foreach (Element element in elementList)
			{
				if (element.name.Equals("ALL_STRINGS"))
				{
					instrument = element;
					break;
				}
			}

			// Fail ?
			if (instrument == null)
				return null;

			// Update elements with the instrument info values
			foreach (Element element in elementList)
			{
				// The octave buttons keep no saved state of their own; their scripts are rebuilt
				// on each call and shift the strings' START_X by 12 down or up.
				if (element.name.IndexOf("OCTAVE-") == 0)
				{
					ElementButton ebutton = (ElementButton)element;
					ebutton.script = "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_X + "-12;";
				}
				else if (element.name.IndexOf("OCTAVE+") == 0)
				{
					ElementButton ebutton = (ElementButton)element;
					ebutton.script = "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_X + "+12;";
				}
				else if (element.name.IndexOf("BUTTON") == 0)
				{
					// Low or High pressure range becomes the maximum of each pad's Dynamic
					// setting.
					if (settings.getValueOfSetting("Dynamic").Equals("Low"))
						element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_LOW);
					else
						element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_HIGH);

					element.settings.setValueOfSetting("AftertouchType", settings.getValueOfSetting("AftertouchType"));
				}
				else if (element.name.IndexOf("STRING") == 0)
				{
					// Strings use their own Dynamic maxima; loadMidiData compares the first string
					// against DYNAMIC_STRING_LOW to get back Low or High.
					if (settings.getValueOfSetting("Dynamic").Equals("Low"))
						element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_STRING_LOW);
					else
						element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_STRING_HIGH);

					// The module Fretless checkbox is stored only as each string's Mode, which
					// loadMidiData reads back.
					if (settings.getIntValueOfSetting("Fretless") == 1)
						element.settings.setValueOfSetting("Mode", "Fretless");
					else
						element.settings.setValueOfSetting("Mode", "Fretted");
				}
				else if (element.name.IndexOf("INIT_SCRIPT") == 0)
				{
					// INIT_SCRIPT stores range and flag settings that have no element of their
					// own, as a chain of commands aimed at the string elements.
					ElementScript elementScript = (ElementScript)element;

					string elementScriptValue = "";

					// PitchRange
					int range;
					// While vibrato is enabled, i.e. the fretboard is fretted, the pitch range
					// sent is the vibrato slider maximum. Otherwise the fretless PitchRange choice
					// is sent. loadMidiData reads it back by the Fretless setting.
					if(!settings.getSettingWithName("Vibrato").disabled)
						range = (int)settings.getMaxValueOfSetting("VibratoValue");
					else
						range = settings.getIntValueOfSetting("PitchRange");
					// Each script command has the form "c<target>.<parameter><op><value>;".
					// loadMidiData relies on the '.' before the number, and on ';' ending each
					// command.
					elementScriptValue += "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X + "=" + range + ";";

					// ValueRange
					range = (int)settings.getMaxValueOfSetting("BendingValue");
					// The bending slider maximum is sent as LIMIT_Y and read back into
					// BendingValue.
					elementScriptValue += "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_Y + "=" + range + ";";

					// Vibrato enabled
					if (settings.getIntValueOfSetting("Vibrato") == 1)
						elementScriptValue += "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X + "=1;";

					// Bending enabled
					if (settings.getIntValueOfSetting("Bending") == 1)
						elementScriptValue += "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y + "=1;";

					// Aftertouch enabled
					if (settings.getIntValueOfSetting("Aftertouch") == 1)
					{
						if (settings.getValueOfSetting("AftertouchType").Equals("Polyphonic"))
							elementScriptValue += "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH + "=1;";
						else
							elementScriptValue += "c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH + "=1;";
					}

					// Flags are written only when set; loadMidiData first clears Vibrato, Bending
					// and Aftertouch, so a missing command reads back as off.
					elementScript.script = elementScriptValue;
				}
			}

			// Base method
			byte[] definitionData = base.getMidiDescription();
			// The header below is read from the first bytes of the base result, so a null result
			// cannot be patched.
			if (definitionData == null)
				return null;

			// The header struct is decoded from offset 0, its fields are overwritten, then it is
			// copied back over the same bytes.
			MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(definitionData, 0, typeof(MidiObject.InstrumentData));

			// Type, version, revision, color, options and tag position are all set here, whatever
			// the base class wrote.
			instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_POP_FRETBOARD;
			instrumentData.instrumentHeader.midiHeader.version = POP_FRETBOARD_VERSION[versionIndex];
			instrumentData.revision = POP_FRETBOARD_REVISION;
			instrumentData.instrumentHeader.color = (byte)this.color;
			instrumentData.options = (byte)moduleOptions;
			instrumentData.tagPosition = (byte)this.tagPosition;

			// OPTION_MPE marks MPE; a BEGIN or END bit selects channels 1-8 or 9-16, and neither
			// bit means 1-16.
			if (settings.getIntValueOfSetting("MPE") == 1)
			{
				instrumentData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE;

				if (settings.getValueOfSetting("MpeChannels").Equals("1-8"))
					instrumentData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN;
				else if (settings.getValueOfSetting("MpeChannels").Equals("9-16"))
					instrumentData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END;
			}

			// Setting the new Definition length to the real length
			IntPtr newDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
			// The struct is marshalled into unmanaged memory and copied over the first SizeOf
			// bytes of definitionData; the element data after them stays as the base class wrote
			// it.
			Marshal.StructureToPtr(instrumentData, newDataPtr, true);
			Marshal.Copy(newDataPtr, definitionData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
			Marshal.FreeHGlobal(newDataPtr);

			return definitionData;
		}

		/// <summary>
		/// Loads a serialized module from midiData at offset, then rebuilds module and ALL_STRINGS
		/// settings from the per-string values and the INIT_SCRIPT text. Returns the base offset,
		/// or 0 when the base load fails or ALL_STRINGS is missing.
		/// </summary>
		public override int loadMidiData(byte[] midiData, int offset)
		{
			// The base class fills the elements first; everything below reads back what it loaded.
			int data_offset = base.loadMidiData(midiData, offset);
			if (data_offset == 0)
				return 0;

			// Get data MIDI from structure
			MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));

			// Reverses the option bits written by getMidiDescription.
			if ((instrumentData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE) != 0)
			{
				settings.setIntValueOfSetting("MPE", 1);
				if ((instrumentData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN) != 0)
					settings.setValueOfSetting("MpeChannels", "1-8");
				else if ((instrumentData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END) != 0)
					settings.setValueOfSetting("MpeChannels", "9-16");
				else
					settings.setValueOfSetting("MpeChannels", "1-16");
			}
			else
				settings.setIntValueOfSetting("MPE", 0);

			// Get the main element with the overall settings
			Element instrument = null;
			foreach (Element element in elementList)
			{
				if (element.name.Equals("ALL_STRINGS"))
				{
					instrument = element;
					break;
				}
			}

			// Fail?
			if (instrument == null)
				return 0;

			// Strings are stored by their number, so elementString[0] is STRING1 whatever the
			// order of elementList.
			ElementString[] elementString = new ElementString[POP_FRETBOARD_STRING_NBR[versionIndex]];
			bool firstString = true;

			// Shared values start from the first string met; -1 afterwards means the strings
			// disagree, and it is then written to ALL_STRINGS as such or shown as a blank.
			int stringNoteChannel = -1;
			int stringMinVelocity = -10000;
			int stringMaxVelocity = 10000;

			// Some parameters are common for all strings, find them out
			foreach (Element element in elementList)
			{
				if (element.name.IndexOf("STRING") == 0)
				{
					// "STRING4" gives 4, stored at index 3.
					int stringNbr = int.Parse(element.name.Substring(6));
					elementString[stringNbr - 1] = (ElementString)element;

					// Dynamic and Fretless are taken from this one string only; the other strings
					// are not compared for them.
					if (firstString)
					{
						firstString = false;
						stringNoteChannel = element.settings.getIntValueOfSetting("NoteChannel");
						stringMinVelocity = (int)element.settings.getMinValueOfSetting("NoteVelocity");
						stringMaxVelocity = (int)element.settings.getMaxValueOfSetting("NoteVelocity");

						// Any string maximum other than DYNAMIC_STRING_LOW reads back as High.
						if (element.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_STRING_LOW)
							settings.setValueOfSetting("Dynamic", "Low");
						else
							settings.setValueOfSetting("Dynamic", "High");

						if (element.settings.getValueOfSetting("Mode").Equals("Fretted"))
							settings.setIntValueOfSetting("Fretless", 0);
						else
							settings.setIntValueOfSetting("Fretless", 1);
					}
					else
					{
						// A single mismatch sets the value to -1, and a later string equal to the
						// first cannot restore it, since it is now compared against -1.
						if (element.settings.getIntValueOfSetting("NoteChannel") != stringNoteChannel)
							stringNoteChannel = -1;
						if ((int)element.settings.getMinValueOfSetting("NoteVelocity") != stringMinVelocity)
							stringMinVelocity = -1;
						if ((int)element.settings.getMaxValueOfSetting("NoteVelocity") != stringMaxVelocity)
							stringMaxVelocity = -1;
					}
				}
				else if (element.name.IndexOf("INIT_SCRIPT") == 0)
				{
					// Reads the command chain written by getMidiDescription and turns each command
					// back into module settings.
					ElementScript elementScript = (ElementScript)element;

					// Initialize all values before parsing the script
					settings.setIntValueOfSetting("Vibrato", 0);
					settings.setIntValueOfSetting("Bending", 0);
					settings.setIntValueOfSetting("Aftertouch", 0);

					// Parse the script
					string script = elementScript.script;
					// Indexes into these bytes use script.Length, so they line up only while the
					// script is single-byte text.
					byte[] scriptChars = Encoding.UTF8.GetBytes(script);
					int offset_script = 0;

					// An empty script parses nothing and leaves the three flags at 0.
					while (script.Length > 0)
					{
						// Parameter nbr
						uint nbr = 0;
						// Skips the target part up to the '.', then steps past it to the parameter
						// number.
						for (; offset_script < script.Length; offset_script++)
						{
							if (scriptChars[offset_script] == '.')
								break;
						}
						offset_script++;

						// Reads decimal digits until the first non-digit. For "c<t>.<p>=24;" this
						// yields <p> and stops on '='.
						for (; offset_script < script.Length; offset_script++)
						{
							if ((scriptChars[offset_script] < '0') || (scriptChars[offset_script] > '9'))
								break;
							nbr *= 10;
							nbr += (uint)(scriptChars[offset_script] - '0');
						}

						// Parameter value
						uint value;
						// Parameter numbers not listed here are skipped without changing any
						// setting.
						switch ((MidiObject.SCRIPT_PARAMETERS)nbr)
						{
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X:
								{
									// Steps over the one operator character ('=', '+' or '-')
									// before reading the value digits; a sign is not kept.
									offset_script++;
									value = 0;
									for (; offset_script < script.Length; offset_script++)
									{
										if ((scriptChars[offset_script] < '0') || (scriptChars[offset_script] > '9'))
											break;
										value *= 10;
										value += (uint)(scriptChars[offset_script] - '0');
									}
									// Fretless, read from the first string before this script,
									// tells which setting getMidiDescription wrote LIMIT_X from.
									if (settings.getIntValueOfSetting("Fretless") == 1)
										settings.setIntValueOfSetting("PitchRange", (int)value);
									else
										settings.setMaxValueOfSetting("VibratoValue", value);
								}
								break;

							// A START_X command writes its digits into PitchRange.
							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_X:
								{
									offset_script++;
									value = 0;
									for (; offset_script < script.Length; offset_script++)
									{
										if ((scriptChars[offset_script] < '0') || (scriptChars[offset_script] > '9'))
											break;
										value *= 10;
										value += (uint)(scriptChars[offset_script] - '0');
									}
									settings.setIntValueOfSetting("PitchRange", (int)value);
								}
								break;

							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_Y:
								{
									offset_script++;
									value = 0;
									for (; offset_script < script.Length; offset_script++)
									{
										if ((scriptChars[offset_script] < '0') || (scriptChars[offset_script] > '9'))
											break;
										value *= 10;
										value += (uint)(scriptChars[offset_script] - '0');
									}
									// The value becomes the slider maximum, as getMidiDescription
									// sent the maximum and not the current value.
									settings.setMaxValueOfSetting("BendingValue", value);
								}
								break;

							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X:
								{
									settings.setIntValueOfSetting("Vibrato", 1);
								}
								break;

							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y:
								{
									settings.setIntValueOfSetting("Bending", 1);
								}
								break;

							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH:
								{
									settings.setIntValueOfSetting("Aftertouch", 1);
									settings.setValueOfSetting("AftertouchType", "Polyphonic");
								}
								break;

							case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH:
								{
									settings.setIntValueOfSetting("Aftertouch", 1);
									settings.setValueOfSetting("AftertouchType", "Channel");
								}
								break;
						}

						// Moves to the ';' that ends this command; the next pass searches for '.'
						// from there.
						for (; (offset_script < script.Length) && (scriptChars[offset_script] != ';'); offset_script++) ;

						// The loop ends when no further ';' is found before the end of the script.
						if (offset_script >= script.Length)
							break;
					}
				}
			}

			// From first string, deduce the first note and the tuning table
			int tuningTable_Indx = 0;
			// The first note is STRING1's note; it is replaced by -1 below when no tuning fits.
			int firstNote = elementString[0].settings.getIntValueOfSetting("Note");
			bool loop;
			do
			{
				loop = false;
				// Checks each adjacent pair against the candidate table. Any mismatch moves to the
				// next table and restarts from string 2.
				for (int stringIndx = 1; stringIndx < POP_FRETBOARD_STRING_NBR[versionIndex]; stringIndx++)
				{
					double noteIndxMinus1 = elementString[stringIndx - 1].settings.getIntValueOfSetting("Note");
					double noteIndx = elementString[stringIndx].settings.getIntValueOfSetting("Note");
					TUNING tuningTableIndx = tuningTable[tuningTable_Indx];
					// Expected note of this string. For table 0, after 55 on string 4 the step is
					// table[3] = 4, so string 5 must be 59.
					double delta = noteIndxMinus1 + tuningTableIndx.table[(stringIndx - 1) % tuningTableIndx.size];
					if (noteIndx != delta)
					{
						// Notes 40, 45, 50, 55, 59, 64 match table 0; if string 2 were 46 the
						// index goes to 1, which is past the only table, and both values become
						// -1.
						tuningTable_Indx++;
						if (tuningTable_Indx >= tuningTable.Length)
						{
							tuningTable_Indx = -1;
							firstNote = -1;
							break;
						}
						loop = true;
						break;
					}
				}
			} while (loop);

			// Set values to overall instrument
			instrument.settings.setIntValueOfSetting("Tunning", tuningTable_Indx);
			// The note channel is stored even when it is -1, which means the strings use different
			// channels.
			instrument.settings.setIntValueOfSetting("Note", firstNote);
			instrument.settings.setIntValueOfSetting("NoteChannel", stringNoteChannel);
			// Velocity ranges are shared only when both limits agree on every string; otherwise
			// the setting is shown blank.
			if ((stringMinVelocity == -1) || (stringMaxVelocity == -1))
				instrument.settings.setValueOfSetting("NoteVelocity", "");
			else
			{
				instrument.settings.setMinValueOfSetting("NoteVelocity", stringMinVelocity);
				instrument.settings.setMaxValueOfSetting("NoteVelocity", stringMaxVelocity);
			}

			return data_offset;
		}

		/// <summary>
		/// Fills the Color combobox with two fixed choices; each stored value is the color id
		/// turned into a string, and each choice is shown with its display name.
		/// </summary>
		public override void setFullPrivileges(bool value)
		{
			string[] allColorLabel = new string[] { "Pantone638C", "Pantone137C" };
			string[] allColorName = new string[] { "Water", "Fire" };

			List<string> allColorValue = new List<string>();
			foreach (string label in allColorLabel)
			{
				var indx = Utils.stringFromInteger(getColorIdWithName(label));
				allColorValue.Add(indx);
			}

			// Replaces the single "Unknown" placeholder that initModule creates before calling
			// this method.
			settings.setValuesOfSetting("Color", allColorValue.ToArray(), allColorName);
		}

		/// <summary>
		/// Ordered list of element names: initModule names each element it creates by its position
		/// in this list, and elementId is that position plus one. Reordering entries renames and
		/// renumbers elements.
		/// </summary>
		protected override MidiStructureComponent[] getMidiStructure()
		{
			return new MidiStructureComponent[] {
				new MidiStructureComponent(6, "STRING1"),
				new MidiStructureComponent(6, "STRING2"),
				new MidiStructureComponent(6, "STRING3"),
				new MidiStructureComponent(6, "STRING4"),
				new MidiStructureComponent(6, "STRING5"),
				new MidiStructureComponent(6, "STRING6"),
				new MidiStructureComponent(4, "OCTAVE-"),
				new MidiStructureComponent(4, "OCTAVE+"),
				new MidiStructureComponent(2, "BUTTON1"),
				new MidiStructureComponent(2, "BUTTON2"),
				new MidiStructureComponent(7, "BUBBLE"),
				new MidiStructureComponent(7, "AREA"),
				new MidiStructureComponent(9, "INIT_SCRIPT")
			};
		}

		/// <summary>
		/// Builds all settings and elements. Creation order must follow getMidiStructure, because
		/// index walks through that list; ALL_STRINGS and the backgrounds are not in it and do not
		/// advance index.
		/// </summary>
		protected override void initModule()
		{
			// 40 is the First note of ALL_STRINGS, so string notes start at 40 as traced in
			// updateNotesWithTuning.
			int initialNote = 40;
			int channel = 2;
			int pad1ChannelLaunchValue = 1;
			int initialTuning = 0;
			int initialFretlessPitchRange = 24;
			int initialCC = 14;
			int initialPC = 0;
			int areaChannel = channel;

			string[] tunning = new string[] { "Guitar" };
			string[] tunningIndexValue = new string[] { "0"};

			string[] aftertouchTypes = new string[] { "Polyphonic", "Channel"};

			string[] pitchRangeValues = new string[] { "12", "24", "48", "96"}; // limit values;
			string[] pitchRangeNames = new string[] { "12 semitones", "24 semitones", "48 semitones", "96 semitones"};
			string[] dynamicValues = new string[] { "Low", "High" };

			string[] mpeChannels = new string[] { "1-16", "1-8", "9-16" };

			//------------------------------------

			Setting itemColor = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
			// The Color setting must exist before setFullPrivileges replaces its choices.
			settings.addSetting(itemColor);
			setFullPrivileges(fullPrivileges);

			Setting item = new SettingCellCheckbox("ReadOnly", "Locked", 0);
			settings.addSetting(item);

			Setting itemFretless = new SettingCellCheckbox("Fretless", "Fretless", 1);
			settings.addSetting(itemFretless);

			Setting itemVibrato = new SettingCellCheckbox("Vibrato", "Vibrato", 0);
			settings.addSetting(itemVibrato);

			Setting itemBending = new SettingCellCheckbox("Bending", "Bending", 1);
			settings.addSetting(itemBending);

			Setting itemAftertouch = new SettingCellCheckbox("Aftertouch", "Aftertouch", 0);
			settings.addSetting(itemAftertouch);

			Setting itemMpe = new SettingCellCheckbox("MPE", "MPE", 0);
			settings.addSetting(itemMpe);

			Setting itemExpert = new SettingCellCheckbox("Expert", "Custom mapping", 0);
			settings.addSetting(itemExpert);

			Setting itemAdvanced = new SettingCellCategory("Advanced", "Advanced settings");
			settings.addSetting(itemAdvanced);

			Setting itemDynamic = new SettingCellCombobox("Dynamic", "Pressure range", dynamicValues, dynamicValues, "Low");
			itemAdvanced.addSetting(itemDynamic);

			Setting itemMpeChannels = new SettingCellCombobox("MpeChannels", "MPE Channels", mpeChannels, mpeChannels, "1-16");
			itemAdvanced.addSetting(itemMpeChannels);

			Setting itemAftertouchType = new SettingCellCombobox("AftertouchType", "Aftertouch", aftertouchTypes, aftertouchTypes, "Channel");
			itemAdvanced.addSetting(itemAftertouchType);

			// Both sliders are given 8192 and a second number; getMidiDescription sends the maxima
			// of VibratoValue and BendingValue as LIMIT_X and LIMIT_Y.
			Setting itemVibratoValue = new SettingCellSlider("VibratoValue", "Vibrato", 8192, 1024);
			itemAdvanced.addSetting(itemVibratoValue);

			Setting itemBendingValue = new SettingCellSlider("BendingValue", "Bending", 8192, 800);
			itemAdvanced.addSetting(itemBendingValue);

			// Names are shown and values are stored; the default "48" is the value, shown as "48
			// semitones".
			Setting itemPitchRange = new SettingCellCombobox("PitchRange", "Fretless PitchRange", pitchRangeNames, pitchRangeValues, "48");
			itemAdvanced.addSetting(itemPitchRange);

			// Background under the frets
			Rect rect = new Rect();
			// index starts at 1 so that getMidiStructure()[index - 1] is the first entry and
			// elementId starts at 1.
			int index = 1;
			for(int fret = 0;fret < POP_FRETBOARD_FRET_NBR[versionIndex]; fret++)
            {
				Element element = new Element();

				// Frets are spaced 19.5 mm apart from X 66.06: fret 0 at 66.06 and fret 7 at
				// 202.56.
				rect.X = POP_FRETBOARD_FRET_BORDER_SIZE_X_MM[versionIndex] + fret * POP_FRETBOARD_FRET_PITCH_MM[versionIndex];
				rect.Width = POP_FRETBOARD_FRET_WIDTH_MM[versionIndex];

				// BIG and SMALL metrics choose the Y and height of each fret from the fret number.
				if ((fret == 0) || (fret == 1) || (fret == 13))
				{
					rect.Y = POP_FRETBOARD_FRET_BIG_BORDER_SIZE_Y_MM[versionIndex];
					rect.Height = POP_FRETBOARD_FRET_BIG_HEIGHT_MM[versionIndex];
				}
				else
				{
					rect.Y = POP_FRETBOARD_FRET_SMALL_BORDER_SIZE_Y_MM[versionIndex];
					rect.Height = POP_FRETBOARD_FRET_SMALL_HEIGHT_MM[versionIndex];
				}
				element.dimensionMM = rect;
				element.radiusMM = 1.5;
				element.isColorizable = true;

				// Frets are added as background elements, so they get no name or id from
				// getMidiStructure.
				addBackgroundElement(element);
			}

			// Strings
			for (int stringIndex = 0; stringIndex < POP_FRETBOARD_STRING_NBR[versionIndex]; stringIndex++)
			{
				// Single strings start with note 0; updateNotesWithTuning gives them real notes
				// once ALL_STRINGS exists.
				ElementString element = new ElementString(new StringOptions()
				{
					noteChannel = { value = channel },
					note = { value = 0 },
					noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 50, valueMax = 127 },
					fretNbr = { value = POP_FRETBOARD_FRET_NBR[versionIndex] },
					mode = { value = "Fretless", enable = false }
				});

				// Strings take the first six names, STRING1 to STRING6, with elementId 1 to 6.
				element.name = getMidiStructure()[index - 1].name;
				element.elementId = index++;
				element.layerNbr = 1;
				element.z = 0;
				element.depth = 30;

				rect.X = POP_FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];
				// Strings are 12 mm apart from Y 13.5: string 1 at 13.5 and string 6 at 73.5, each
				// 3 mm high.
				rect.Y = POP_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex] + (stringIndex) * POP_FRETBOARD_STRING_PITCH_MM[versionIndex];
				rect.Width = POP_FRETBOARD_STRING_WIDTH_MM[versionIndex];
				rect.Height = POP_FRETBOARD_STRING_HEIGHT_MM[versionIndex];
				element.dimensionMM = rect;

				// Touch area
				rect.X = POP_FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];
				// The touch area grows by 3 mm above and below each string: Y 10.5 and height 9
				// for string 1.
				rect.Y = POP_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex] - POP_FRETBOARD_STRING_TOUCH_MARGIN_Y_MM[versionIndex] + (stringIndex) * POP_FRETBOARD_STRING_PITCH_MM[versionIndex];
				rect.Width = POP_FRETBOARD_STRING_WIDTH_MM[versionIndex];
				rect.Height = POP_FRETBOARD_STRING_HEIGHT_MM[versionIndex] + 2 * POP_FRETBOARD_STRING_TOUCH_MARGIN_Y_MM[versionIndex];
				element.touchAreaMM = rect;

				element.radiusMM = 1.5;
				element.isColorizable = true;
				// Starts disabled to match Expert off, where ALL_STRINGS is the element being
				// edited.
				element.disabled = true;

				addElement(element);
			}

			// Unique element to set-up all strings
			ElementString elementString = new ElementString(new StringOptions()
			{
				note = { value = initialNote },
				noteChannel = { value = channel },
				noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 50, valueMax = 127 }
			});
			// ALL_STRINGS is placed over the whole string span.
			rect.X = POP_FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];
			rect.Y = POP_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex];
			rect.Width = POP_FRETBOARD_STRING_WIDTH_MM[versionIndex];
			// 90 - 2 * 13.5 = 63 mm, from Y 13.5 to 76.5, which is the bottom of string 6 (73.5 +
			// 3).
			rect.Height = (90) - 2 * POP_FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex];
			elementString.dimensionMM = rect;

			elementString.name = "ALL_STRINGS";
			elementString.radiusMM = 1.5;
			elementString.isColorizable = false;
			// Invisible but enabled, so its settings are edited while it does not show on the
			// board.
			elementString.invisible = true;
			elementString.disabled = false;

			addElement(elementString);

			// The Note setting of ALL_STRINGS is relabelled "First note", since it sets STRING1
			// and the other strings are derived from it.
			Setting itemNote = elementString.settings.getSettingWithName("Note");
			itemNote.dictionary["Title"] = "First note";

			// The Tunning combobox sits right after First note; its value is an index into
			// tuningTable.
			Setting itemTuning = new SettingCellCombobox("Tunning", "Tunning", tunning, tunningIndexValue, "0");
			elementString.settings.addSettingAfter(itemTuning, itemNote);

			// Set all the notes according to the tuning
			updateNotesWithTuning(initialTuning, initialNote);

			// Octave -/+ buttons
			for (int button = 0; button < POP_FRETBOARD_OCTAVE_BUTTON_NBR[versionIndex]; button++)
			{
				ElementButton element = new ElementButton(null);
				element.name = getMidiStructure()[index - 1].name;
				element.elementId = index++;
				element.layerNbr = 1;
				element.z = 0;
				element.depth = 40;

				// Touch area
				rect.X = POP_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_X_MM[versionIndex] + button * POP_FRETBOARD_OCTAVE_BUTTON_PITCH_MM[versionIndex];
				// Octave buttons sit 20 mm apart at X 6.78 and 26.78, Y 12.02, as 12 mm squares
				// used for both drawing and touch.
				rect.Y = POP_FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
				rect.Width = POP_FRETBOARD_BUTTON_WIDTH_MM[versionIndex];
				rect.Height = POP_FRETBOARD_BUTTON_HEIGHT_MM[versionIndex];
				element.dimensionMM = rect;
				element.touchAreaMM = rect;

				element.radiusMM = 3;
				element.isColorizable = true;
				// Their scripts are written in getMidiDescription, and with noBackup they are
				// excluded from what is backed up.
				element.noBackup = true;
				element.disabled = true;

				addElement(element);
			}

			// Buttons
			for (int button = 0; button < POP_FRETBOARD_FUNCTION_BUTTON_NBR[versionIndex]; button++)
			{
				// Both pads are set up the same way except for note, CC, PC and script channel,
				// which differ by button.
				PadOptions padOptions = new PadOptions();

				// Function
				padOptions.function.value = "Note";

				// Note configuration
				if (button == 0)
					padOptions.note.value = 1;
				else
					padOptions.note.value = 0;
				// Note defaults: button 0 plays note 1 and button 1 plays note 0, both on channel
				// 1 and at fixed velocity 127.
				padOptions.noteChannel.value = pad1ChannelLaunchValue;
				padOptions.noteVelocity.limitMin = 1;
				padOptions.noteVelocity.limitMax = 127;
				padOptions.noteVelocity.valueMin = 127;
				padOptions.noteVelocity.valueMax = 127;
				padOptions.noteVelocity.enable = false;

				// CC configuration
				padOptions.cc.value = initialCC++;
				padOptions.ccChannel.value = channel;
				padOptions.ccRange.limitMin = 0;
				padOptions.ccRange.limitMax = 127;
				padOptions.ccRange.valueMin = 127;
				padOptions.ccRange.valueMax = 127;
				padOptions.ccDirection.value = "Natural";

				// PC configuration
				padOptions.pc.value = initialPC++;
				padOptions.pcChannel.value = channel;

				// Pitchbend configuration
				padOptions.pitchbendChannel.value = channel;
				padOptions.pitchbendRange.limitMax = 8192;
				padOptions.pitchbendRange.valueMax = 8192;
				padOptions.pitchbendDirection.value = "Up";

				// Script configuration
				padOptions.scriptTarget.value = "c" + (int)Element.ELEMENTS.ELEMENT_STRING;
				padOptions.scriptChannel.enable = true;
				// Script channel is channel + button: 2 for the first pad and 3 for the second.
				padOptions.scriptChannelValue.value = channel + button;
				padOptions.scriptVibrato.enable = true;
				padOptions.scriptBending.enable = true;
				padOptions.scriptPolyAftertouch.enable = true;
				padOptions.scriptChannelAftertouch.enable = true;
				padOptions.scriptFretless.value =
						"c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X + "=" + initialFretlessPitchRange + ";" +
						"c" + (int)Element.ELEMENTS.ELEMENT_STRING + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_FRETLESS + "^1;";
				padOptions.scriptFretless.enable = true;

				// Create element
				ElementPad element = new ElementPad(padOptions);

				element.name = getMidiStructure()[index - 1].name;
				element.elementId = index++;
				element.layerNbr = 1;
				element.z = 0;
				element.depth = 40;

				// Touch area
				rect.X = POP_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex] + button * POP_FRETBOARD_FUNCTION_BUTTON_PITCH_MM[versionIndex];
				// Pads share the octave buttons' X positions (6.78 and 26.78) but lie lower, at Y
				// 66.02.
				rect.Y = POP_FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
				rect.Width = POP_FRETBOARD_BUTTON_WIDTH_MM[versionIndex];
				rect.Height = POP_FRETBOARD_BUTTON_HEIGHT_MM[versionIndex];
				element.dimensionMM = rect;
				element.touchAreaMM = rect;

				element.radiusMM = 3;
				element.isColorizable = true;

				element.disabled = false;

				addElement(element);
			}

			// Bubble
			ElementArea elementArea = new ElementArea(new AreaOptions()
			{
				type = { value = "BUBBLE" },
				enableX = { value = 0 },
				channelX = { value = channel },
				controlX = { value = 75 },
				rangeX = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },
				directionX = { value = "Natural" },
				startValueX = { value = 64 },
				enableY = { value = 0 },
				channelY = { value = channel },
				controlY = { value = 76 },
				rangeY = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },
				directionY = { value = "Natural" },
				startValueY = { value = 64 },
				enableZ = { value = 1 },
				channelZ = { value = channel },
				controlZ = { value = 1 },
				rangeZ = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },
				directionZ = { value = "Natural" }
			});

			// The bubble takes the BUBBLE name, elementId 11, and is layered above the other
			// elements (layer 4, z 20).
			elementArea.name = getMidiStructure()[index - 1].name;
			elementArea.elementId = index++;
			elementArea.layerNbr = 4;
			elementArea.z = 20;
			elementArea.depth = 127;

			// An 18 mm square at X 13.78, Y 36.
			rect.X = POP_FRETBOARD_BUBBLE_BORDER_SIZE_X_MM[versionIndex];
			rect.Y = POP_FRETBOARD_BUBBLE_BORDER_SIZE_Y_MM[versionIndex];
			rect.Width = POP_FRETBOARD_BUBBLE_WIDTH_MM[versionIndex];
			rect.Height = POP_FRETBOARD_BUBBLE_HEIGHT_MM[versionIndex];
			elementArea.dimensionMM = rect;

			// The touch area is inset 3 mm on every side: X 16.78, Y 39, 12 by 12 mm.
			rect.X = POP_FRETBOARD_BUBBLE_BORDER_SIZE_X_MM[versionIndex] + POP_FRETBOARD_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
			rect.Y = POP_FRETBOARD_BUBBLE_BORDER_SIZE_Y_MM[versionIndex] + POP_FRETBOARD_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
			rect.Width = POP_FRETBOARD_BUBBLE_WIDTH_MM[versionIndex] - 2 * POP_FRETBOARD_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
			rect.Height = POP_FRETBOARD_BUBBLE_HEIGHT_MM[versionIndex] - 2 * POP_FRETBOARD_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
			elementArea.touchAreaMM = rect;

			// A radius of 90 mm, much larger than the element, draws it as a circle.
			elementArea.radiusMM = 90;
			elementArea.isColorizable = true;

			addElement(elementArea);

			// Area background
			Element elementBack = new Element();

			// The background runs 3 mm beyond the area on every side: (215,5) 40 by 80 around
			// (218,8) 34 by 74.
			rect.X = POP_FRETBOARD_AREA_BACKGROUND_X_MM[versionIndex];
			rect.Y = POP_FRETBOARD_AREA_BACKGROUND_Y_MM[versionIndex];
			rect.Width = POP_FRETBOARD_AREA_BACKGROUND_WIDTH_MM[versionIndex];
			rect.Height = POP_FRETBOARD_AREA_BACKGROUND_HEIGHT_MM[versionIndex];
			elementBack.dimensionMM = rect;

			elementBack.isColorizable = true;
			elementBack.radiusMM = 4.5;

			addBackgroundElement(elementBack);

			// Area rectangular
			AreaOptions options = new AreaOptions();
			// X, Y and Z send CC 12, 13 and 80 on the module channel; Z is fixed at 127 by its
			// range.
			options.enableX.value = 1;
			options.channelX.value = areaChannel;
			options.controlX.value = 12;
			options.rangeX.limitMin = 0;
			options.rangeX.limitMax = 127;
			options.rangeX.valueMin = 0;
			options.rangeX.valueMax = 127;
			options.directionX.value = "Natural";
			options.modeX.value = "Absolute";
			options.demultiplierX.value = 2;
			options.enableCC14BitsX.value = 0;
			// The fine CC is the coarse CC plus one, 13 for X and 14 for Y; 14-bit mode starts
			// off.
			options.ccFineX.value = options.controlX.value + 1;
			options.enableY.value = 1;
			options.channelY.value = areaChannel;
			options.controlY.value = 13;
			options.rangeY.limitMin = 0;
			options.rangeY.limitMax = 127;
			options.rangeY.valueMin = 0;
			options.rangeY.valueMax = 127;
			options.directionY.value = "Natural";
			options.modeY.value = "Absolute";
			options.demultiplierY.value = 2;
			options.enableCC14BitsY.value = 0;
			options.ccFineY.value = options.controlY.value + 1;
			options.enableZ.value = 1;
			options.channelZ.value = areaChannel;
			options.controlZ.value = 80;
			options.rangeZ.limitMin = 0;
			options.rangeZ.limitMax = 127;
			options.rangeZ.valueMin = 127;
			options.rangeZ.valueMax = 127;
			options.directionZ.value = "Natural";

			// The rectangular area takes the AREA name and elementId 12.
			ElementArea element2 = new ElementArea(options);

			element2.name = getMidiStructure()[index - 1].name;
			element2.elementId = index++;
			element2.layerNbr = 1;
			element2.z = 0;
			element2.depth = 40;

			rect.X = POP_FRETBOARD_AREA_X_MM[versionIndex];
			rect.Y = POP_FRETBOARD_AREA_Y_MM[versionIndex];
			rect.Width = POP_FRETBOARD_AREA_WIDTH_MM[versionIndex];
			rect.Height = POP_FRETBOARD_AREA_HEIGHT_MM[versionIndex];
			element2.dimensionMM = rect;

			// The touch area is inset 2 mm: X 220, Y 10, 30 by 70 mm.
			rect.X = POP_FRETBOARD_AREA_X_MM[versionIndex] + POP_FRETBOARD_AREA_TOUCH_MARGIN_MM[versionIndex];
			rect.Y = POP_FRETBOARD_AREA_Y_MM[versionIndex] + POP_FRETBOARD_AREA_TOUCH_MARGIN_MM[versionIndex];
			rect.Width = POP_FRETBOARD_AREA_WIDTH_MM[versionIndex] - 2 * POP_FRETBOARD_AREA_TOUCH_MARGIN_MM[versionIndex];
			rect.Height = POP_FRETBOARD_AREA_HEIGHT_MM[versionIndex] - 2 * POP_FRETBOARD_AREA_TOUCH_MARGIN_MM[versionIndex];
			element2.touchAreaMM = rect;

			element2.radiusMM = 1.5;
			element2.isColorizable = false;

			addElement(element2);

			// Init Script layer
			ElementScript initLayerElement = new ElementScript(null);
			// INIT_SCRIPT is the last entry, elementId 13. It is disabled and excluded from
			// backup; its script is rebuilt by getMidiDescription.
			initLayerElement.name = getMidiStructure()[index - 1].name;
			initLayerElement.elementId = index++;
			initLayerElement.disabled = true;
			initLayerElement.noBackup = true;
			addElement(initLayerElement);
		}

		/// <summary>
		/// Builds an instance with no settings or elements; only the other constructor runs
		/// initModule.
		/// </summary>
		public PopFretboard()
		{
		}

		/// <summary>
		/// Matches version against POP_FRETBOARD_VERSION to get versionIndex, which all metric
		/// lookups in initModule and the serializers use.
		/// </summary>
		public PopFretboard(int type, int version, int options) : base(type, version, options)
		{
			// Revision is set before initModule runs.
			revision = POP_FRETBOARD_REVISION;

			// -1 remains when the version is not listed, and marks the module as invalid.
			versionIndex = -1;
			for (int indx = 0; indx < POP_FRETBOARD_VERSION.Length; indx++)
			{
				if (version == POP_FRETBOARD_VERSION[indx])
				{
					versionIndex = indx;
					break;
				}
			}

			// A known version builds the full fretboard.
			if (versionIndex != -1)
				initModule();
			else
			{
				// An unknown version keeps only the base set-up; updateModuleView then returns
				// early because invalid is set.
				this.invalid = true;
				base.initModule();
			}
		}
	}
}
