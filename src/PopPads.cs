/*
 * Describes a control module with a 4 by 3 grid of pressure pads, two octave buttons, two function
 * pads, a bubble, an XY area and a hidden script element, all placed in millimetres from
 * per-version tables read at versionIndex. The constructor finds the version's index and calls
 * initModule, which builds the module settings and elements; the other methods depend on those
 * elements and look them up by name. updateModuleView enables or disables element settings from
 * the "Expert" and "MPE" checkboxes, and settingDidChange keeps the invisible ALL_PADS element in
 * step with the individual pads. getMidiDescription copies module settings into elements and
 * patches the base binary header, and loadMidiData does the reverse, rebuilding module settings
 * from the header bits, the pads and the script text.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace editor
{
	/// <summary>
	///  Play Drum
	/// </summary>
	public class PopPads : Module
	{
		/// <summary>
		/// Supported versions; the index of the matching entry becomes versionIndex, which indexes
		/// every table below, so each table needs one entry per version in the same order.
		/// </summary>
		private byte[] POP_PADS_VERSION = {  3  };
		/// <summary>
		/// Written into the revision field of the description built by getMidiDescription.
		/// </summary>
		private byte POP_PADS_REVISION = 1;

		/// <summary>
		/// 4 columns by 3 rows gives 12 pads, which must match PAD1 to PAD12 in getMidiStructure,
		/// because initModule names each element by its position in that list.
		/// </summary>
		private byte[] POP_PADS_PAD_NBR_X = {  4  };
		private byte[] POP_PADS_PAD_NBR_Y = {  3  };

		/// <summary>
		/// Pad origin is border plus index times pitch: the last column (j = 3) starts at 51 + 3 *
		/// 28.75 = 137.25 mm, and the last row (i = 2) at 3.75 + 2 * 28.75 = 61.25 mm.
		/// </summary>
		private double[] POP_PADS_PAD_BORDER_SIZE_X_MM = {  51 };
		private double[] POP_PADS_PAD_BORDER_SIZE_Y_MM = {  3.75 };
		private double[] POP_PADS_PAD_WIDTH_MM = {  25 };
		private double[] POP_PADS_PAD_HEIGHT_MM = {  25 };
		private double[] POP_PADS_PAD_PITCH_X_MM = {  28.75 };
		private double[] POP_PADS_PAD_PITCH_Y_MM = {  28.75 };
		/// <summary>
		/// Taken off each side of a pad for its touch area, so a 25 mm pad has a 23 mm touch
		/// square.
		/// </summary>
		private double[] POP_PADS_PAD_TOUCH_MARGIN_MM = {  1 };

		/// <summary>
		/// Shared by the octave buttons and the function pads.
		/// </summary>
		private double[] POP_PADS_BUTTON_WIDTH_MM = {  12 };
		private double[] POP_PADS_BUTTON_HEIGHT_MM = {  12 };

		/// <summary>
		/// Octave buttons sit at X = 6.78 + i * 20, that is 6.78 and 26.78 mm, on a common Y of
		/// 12.02 mm.
		/// </summary>
		private byte[] POP_PADS_OCTAVE_BUTTON_NBR = {  2 };
		private double[] POP_PADS_OCTAVE_BUTTON_BORDER_SIZE_X_MM = {  6.78 };
		private double[] POP_PADS_OCTAVE_BUTTON_BORDER_SIZE_Y_MM = {  12.02 };
		private double[] POP_PADS_OCTAVE_BUTTON_PITCH_MM = {  20 };

		/// <summary>
		/// Function pads use the same X spacing as the octave buttons but a lower row, Y = 66.02
		/// mm.
		/// </summary>
		private byte[] POP_PADS_FUNCTION_BUTTON_NBR = {  2 };
		private double[] POP_PADS_FUNCTION_BUTTON_BORDER_SIZE_X_MM = {  6.78 };
		private double[] POP_PADS_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = {  66.02 };
		private double[] POP_PADS_FUNCTION_BUTTON_PITCH_MM = {  20 };

		private double[] POP_PADS_BUBBLE_WIDTH_MM = {  18 };
		private double[] POP_PADS_BUBBLE_HEIGHT_MM = {  18 };
		private double[] POP_PADS_BUBBLE_BORDER_SIZE_X_MM = {  13.78 };
		private double[] POP_PADS_BUBBLE_BORDER_SIZE_Y_MM = {  36 };
		/// <summary>
		/// Taken off each side of the bubble, giving a 12 mm touch square starting at (16.78, 39).
		/// </summary>
		private double[] POP_PADS_BUBBLE_TOUCH_MARGIN_MM = {  3 };

		private double[] POP_PADS_AREA_WIDTH_MM = {  74 };
		private double[] POP_PADS_AREA_HEIGHT_MM = {  74 };
		private double[] POP_PADS_AREA_X_MM = {  178 };
		private double[] POP_PADS_AREA_Y_MM = {  8 };
		/// <summary>
		/// The area's touch rectangle is 74 - 2 * 2 = 70 mm square starting at (180, 10).
		/// </summary>
		private double[] POP_PADS_AREA_TOUCH_MARGIN_MM = {  2 };
		/// <summary>
		/// The background rectangle surrounds the area by 3 mm on every side: 175 + 3 = 178 and 80
		/// - 2 * 3 = 74.
		/// </summary>
		private double[] POP_PADS_AREA_BACKGROUND_X_MM = {  175 };
		private double[] POP_PADS_AREA_BACKGROUND_Y_MM = {  5 };
		private double[] POP_PADS_AREA_BACKGROUND_WIDTH_MM = {  80 };
		private double[] POP_PADS_AREA_BACKGROUND_HEIGHT_MM = {  80 };

		/// <summary>
		/// Initializes a new PopPads with default values.
		/// </summary>
		public PopPads ()
		{
		}

		/// <summary>
		/// Initializes a new PopPads from a midi type, a version and options.
		/// </summary>
		/// <param name="type">midi type</param>
		/// <param name="version">version</param>
		/// <param name="options">midi options</param>
		public PopPads(int type, int version, int options) : base (type, version, options)
		{
			// Set before the version check so it is in place whether or not the version is
			// supported.
			revision = POP_PADS_REVISION;
			// Linear search; -1 remains when the requested version has no entry in
			// POP_PADS_VERSION.
			versionIndex = -1;
			for (int i = 0; i < POP_PADS_VERSION.Length; i++) {
				if (version == POP_PADS_VERSION [i]) {
					versionIndex = i;
					break;
				}
			}
			// Only a known version builds this module's own settings and elements.
			if (versionIndex != -1) {
				initModule ();
				return;
			}
			// An unknown version marks the module invalid and runs only the base initialization,
			// so updateModuleView returns early for it.
			invalid = true;
			base.initModule ();
		}
		
		/// <summary>
		/// Update the view of this module.
		/// </summary>
		public override void updateModuleView ()
		{
			// sanity check
			if(invalid)
				return;

			// The base view update runs first; the steps below then override enabled state on top
			// of it.
			base.updateModuleView ();

			// manage mpe channel
			Setting mpeChannelsSetting = settings.getSettingWithName ("MpeChannels");
			// The MPE channel range only matters while MPE is on, so its combobox is greyed out
			// otherwise.
			if (settings.getIntValueOfSetting("MPE")==0) mpeChannelsSetting.disabled = true;
			else mpeChannelsSetting.disabled = false;
			// update() is called after changing disabled so the change shows.
			mpeChannelsSetting.update ();

			// manage custom mapping
			int expert = settings.getIntValueOfSetting("Expert");

			// Expert off: the individual PADn elements are locked and ALL_PADS edits them
			// together; Expert on: the reverse. "ALL_PADS" does not start with "PAD", so it falls
			// to the else-if branch; elements matching neither prefix are left as they are.
			foreach (Element e in elementList) {
				if (expert == 0) {
					if (e.name.IndexOf ("PAD") == 0)
						e.disabled = true;
					else if (e.name.IndexOf ("ALL_PADS") == 0)
						e.disabled = false;
				} else {
					if (e.name.IndexOf ("PAD") == 0)
						e.disabled = false;
					else if (e.name.IndexOf ("ALL_PADS") == 0)
						e.disabled = true;
				}
			}

			// manage mpe
			foreach (Element e in elementList) {
				// Not every element has every channel setting, so a lookup may return null, which
				// is why each use below is guarded.
				Setting noteChannelSetting = e.settings.getSettingWithName ("NoteChannel");
				Setting ccChannelSetting = e.settings.getSettingWithName ("CCChannel");
				Setting pcChannelSetting = e.settings.getSettingWithName ("PCChannel");
				Setting pitchbendChannelSetting = e.settings.getSettingWithName ("PitchbendChannel");
				Setting scriptChannelSetting = e.settings.getSettingWithName ("ScriptChannel");
				Setting channelXSetting = e.settings.getSettingWithName ("ChannelX");
				Setting channelYSetting = e.settings.getSettingWithName ("ChannelY");
				Setting channelZSetting = e.settings.getSettingWithName ("ChannelZ");

				// With MPE on, channel choices on every element are disabled; with MPE off they
				// are all enabled again.
				if (settings.getIntValueOfSetting ("MPE") == 1) {
					if(noteChannelSetting!=null)
						noteChannelSetting.disabled = true;
					if(ccChannelSetting != null)
						ccChannelSetting.disabled = true;
					if(pcChannelSetting != null)
						pcChannelSetting.disabled = true;
					if(pitchbendChannelSetting != null)
						pitchbendChannelSetting.disabled = true;
					if(scriptChannelSetting != null)
						scriptChannelSetting.disabled = true;
					if(channelXSetting != null)
						channelXSetting.disabled = true;
					if(channelYSetting != null)
						channelYSetting.disabled = true;
					if(channelZSetting != null)
						channelZSetting.disabled = true;
				} else {
					if(noteChannelSetting!=null)
						noteChannelSetting.disabled = false;
					if(ccChannelSetting != null)
						ccChannelSetting.disabled = false;
					if(pcChannelSetting != null)
						pcChannelSetting.disabled = false;
					if(pitchbendChannelSetting != null)
						pitchbendChannelSetting.disabled = false;
					if(scriptChannelSetting != null)
						scriptChannelSetting.disabled = false;
					if(channelXSetting != null)
						channelXSetting.disabled = false;
					if(channelYSetting != null)
						channelYSetting.disabled = false;
					if(channelZSetting != null)
						channelZSetting.disabled = false;
				}
				// Each found setting is refreshed whether it was just enabled or disabled.
				if(noteChannelSetting!=null)
					noteChannelSetting.update();
				if(ccChannelSetting != null)
					ccChannelSetting.update();
				if(pcChannelSetting != null)
					pcChannelSetting.update();
				if(pitchbendChannelSetting != null)
					pitchbendChannelSetting.update();
				if(scriptChannelSetting != null)
					scriptChannelSetting.update();
				if(channelXSetting != null)
					channelXSetting.update();
				if(channelYSetting != null)
					channelYSetting.update();
				if(channelZSetting != null)
					channelZSetting.update();
			}
		}

		/// <summary>
		/// Handles an update of a setting of the module.
		/// </summary>
		/// <param name="setting">setting whose value has changed.</param>
		public override void settingDidChange (Setting setting)
		{
			// The base handling runs first; the code below only adds the behaviour specific to
			// this module.
			base.settingDidChange (setting);

			string settingName;

			// The setting's name picks which of the branches below applies.
			settingName = (string)setting.dictionary ["Name"];

			// Toggling custom mapping changes which elements are editable, so the view is rebuilt
			// and the delegate is told the property list changed before returning.
			if(settingName.Equals("Expert")) {
				updateModuleView ();
				if (moduleDelegate != null)
					moduleDelegate.modulePropertiesDidChange (this);
				return;
			}

			// MPE only affects which settings are enabled, so a view refresh is enough.
			if (setting.dictionary ["Name"].Equals ("MPE")) {
				updateModuleView ();
				return;
			}

			// Everything below syncs the ALL_PADS element with the pads; without it there is
			// nothing to sync.
			Element allElement = null;
			foreach (Element e in elementList) {
				if (e.name.Equals ("ALL_PADS")) {
					allElement = e;
					break;
				}
			}
			// Without ALL_PADS there is nothing more to do.
			if (allElement == null)
				return;

			// A change made on ALL_PADS is pushed out to the other elements; a change made on any
			// other element clears the matching field of ALL_PADS.
			if (setting.settings.owner == allElement) {
				// Read as text so any setting's value can be copied as it stands in the else
				// branch below.
				string settingValue = (string)setting.dictionary ["Value"];

				// Notes are handed out consecutively in list order, skipping ALL_PADS: with a
				// first note of 36, PAD1 gets 36, PAD2 gets 37 and PAD12 gets 47, since the pads
				// were added first; loadMidiData relies on this as Note = first + (n - 1) for
				// PADn.
				if (settingName.Equals ("Note")) {
					int note = int.Parse ((string)setting.dictionary ["Value"]);
					foreach (Element e in elementList) {
						// Function is forced back to "Note" so every element plays the note it was
						// just given.
						if (e != setting.settings.owner) {
							e.settings.setIntValueOfSetting("Note", note++);
							e.settings.setValueOfSetting ("Function", "Note");
						}
					}
				} else {
					// Any other ALL_PADS setting, such as NoteChannel or NoteVelocity, is copied
					// verbatim, and Function is again forced to "Note".
					foreach (Element e in elementList) {
						if (e != setting.settings.owner) {
							e.settings.setValueOfSetting ("Function", "Note");
							e.settings.setValueOfSetting (settingName, settingValue);
						}
					}
				}
			} else {
				// Changing a single pad's function breaks the shared note mapping, so all three
				// ALL_PADS note fields are blanked; any other change blanks only the ALL_PADS
				// field of the same name, since the pads may no longer share one value.
				if (settingName.Equals ("Function")) {
					allElement.settings.setValueOfSetting ("Note", "");
					allElement.settings.setValueOfSetting ("NoteChannel", "");
					allElement.settings.setValueOfSetting ("NoteVelocity", "");
				} else {
					allElement.settings.setValueOfSetting (settingName, "");
				}
			}

			return;
		}

		/// <summary>
		/// Provides the description of this module as an array of byte for midi transmit.
		/// </summary>
		/// <returns>array of byte for midi transmit.</returns>
		public override byte[] getMidiDescription()
		{
			// Before the base serializes the elements, module-level settings are copied into the
			// matching elements, chosen by name prefix; elements matching none of the prefixes,
			// such as ALL_PADS and AREA, are left unchanged.
			foreach (Element e in elementList) {
			    if (e.name.IndexOf("INIT_SCRIPT") == 0) {
			        ElementScript script = (ElementScript)e;
				    string value = "";

				    // vibrato
				    int amplitude = (int)settings.getMaxValueOfSetting("VibratoValue");
				    // The vibrato amplitude entry is always written, taken from the maximum of the
				    // VibratoValue slider; the vibrato on flag is added only when the checkbox is
				    // set.
				    value += "*."+((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X)+"="+amplitude.ToString()+";";
				    if(settings.getIntValueOfSetting("Vibrato") == 1)
					    value += "*."+((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X)+"=1;";
				    // aftertouch
				    if (settings.getIntValueOfSetting("Aftertouch") == 1) {
					    // At most one aftertouch entry is written, polyphonic or channel, and none
					    // when aftertouch is off.
					    if(settings.getValueOfSetting("AftertouchType").Equals("Polyphonic"))
						    value += "*."+((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH)+"=1;";
					    else
						    value += "*."+((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH)+"=1;";
				    }
				
			        // Overwrites whatever script text the element held before.
			        script.script = value;
                }
                else if (e.name.IndexOf("PAD") == 0) {
				    // Pads and function pads (ElementPad elements named BUTTONn) share the pad
				    // pressure limits, while the bubble uses its own scaler limits; loadMidiData
				    // turns the first note pad's limit back into "Low" or "High".
				    if (settings.getValueOfSetting ("Dynamic").Equals ("Low"))
					    e.settings.setMaxValueOfSetting ("Dynamic", DYNAMIC_PAD_LOW);
				    else
					    e.settings.setMaxValueOfSetting ("Dynamic", DYNAMIC_PAD_HIGH);
				    // Each pad takes the module's aftertouch type.
				    e.settings.setValueOfSetting ("AftertouchType", settings.getValueOfSetting ("AftertouchType"));
                }
                else if (e.name.IndexOf("BUTTON") == 0) {
				    if (settings.getValueOfSetting ("Dynamic").Equals ("Low"))
					    e.settings.setMaxValueOfSetting ("Dynamic", DYNAMIC_PAD_LOW);
				    else
					    e.settings.setMaxValueOfSetting ("Dynamic", DYNAMIC_PAD_HIGH);
				    // Function pads receive the same pressure limit and aftertouch type as the
				    // grid pads.
				    e.settings.setValueOfSetting ("AftertouchType", settings.getValueOfSetting ("AftertouchType"));
                }
                else if (e.name.IndexOf("BUBBLE") == 0) {
				    // The bubble gets only the pressure limit, from its own pair of scaler
				    // constants.
				    if (settings.getValueOfSetting ("Dynamic").Equals ("Low"))
					    e.settings.setMaxValueOfSetting ("Dynamic", DYNAMIC_BUBBLE_SCALER_LOW);
				    else
					    e.settings.setMaxValueOfSetting ("Dynamic", DYNAMIC_BUBBLE_SCALER_HIGH);
                }
                else if (e.name.IndexOf("OCTAVE-") == 0) {
                    ((ElementButton)e).script = "c"+((int)Element.ELEMENTS.ELEMENT_PAD)+".4-12;";
                }
                else if (e.name.IndexOf("OCTAVE+") == 0) {
                    ((ElementButton)e).script = "c"+((int)Element.ELEMENTS.ELEMENT_PAD)+".4+12;";
                }
            }

			// get standard description
			byte[] description = base.getMidiDescription();
			// A null base description is passed on unchanged and nothing is patched.
			if (description == null)
				return null;

			// convert midi data to struct
			MidiObject.InstrumentData data = (MidiObject.InstrumentData)MidiObject.structureAt(description, 0, typeof(MidiObject.InstrumentData));

			// modify specific values
			data.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_POP_PADS;
			// Indexes the version table with versionIndex set by the constructor.
			data.instrumentHeader.midiHeader.version = POP_PADS_VERSION [versionIndex];
			// Identity, colour, options and tag position are overwritten in the header with this
			// module's values.
			data.revision = POP_PADS_REVISION;
			data.instrumentHeader.color = (byte)color;
			data.options = (byte)moduleOptions;
			data.tagPosition = (byte)tagPosition;

			// MPE bits are ORed on top of moduleOptions; the "1-16" choice sets only OPTION_MPE,
			// which loadMidiData reads back as "1-16".
			if (settings.getIntValueOfSetting ("MPE") == 1) {
				data.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE; // mpe is active

				if (settings.getValueOfSetting ("MpeChannels").Equals ("1-8"))
					data.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN; // channels 1-8
				else if (settings.getValueOfSetting ("MpeChannels").Equals ("9-16"))
					data.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END; // channels 9-16
			}

			// Convert struct to byte array
			IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
			// The struct is marshalled to unmanaged memory and copied over the first SizeOf bytes
			// of description, so only the header changes.
			System.Runtime.InteropServices.Marshal.StructureToPtr(data, ptr, true);
			System.Runtime.InteropServices.Marshal.Copy(ptr, description, 0, System.Runtime.InteropServices.Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
			// Releases the temporary unmanaged buffer.
			System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

			return description;
		}

		/// <summary>
		/// Loads the midi description of this module.
		/// </summary>
		/// <returns>size of midi description.</returns>
		/// <param name="midiData">array of byte of midi description.</param>
		/// <param name="offset">offset to read midi data fron an array of byte of midi description.</param>
		public override int loadMidiData (byte[] midiData, int offset)
		{
			// The base parses the elements and returns the number of bytes consumed; 0 is passed
			// on as a failure.
			int size = base.loadMidiData (midiData, offset);
			if (size == 0)
				return 0;

			// convert midi data to struct
			MidiObject.InstrumentData data = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));

			// init mpe
			if ((data.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE) != 0) {
				settings.setIntValueOfSetting ("MPE", 1);

				if ((data.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN) != 0)
					settings.setValueOfSetting ("MpeChannels", "1-8");
				else if ((data.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END) != 0)
					settings.setValueOfSetting ("MpeChannels", "9-16");
				else
					settings.setValueOfSetting ("MpeChannels", "1-16");
			} else
				settings.setIntValueOfSetting ("MPE", 0);

			// init custom mapping
			int padNote = -1;
			// Sentinels: padNote -1 means no note pad has been seen yet, so the first one sets the
			// baseline.
			int padNoteChannel = -1;
			int padVelocityMin = -10000;
			int padVelocityMax = 10000;
			Element allElement = null;
			foreach (Element e in elementList) {
				if (e.name.Equals ("ALL_PADS")) {
					allElement = e;
					break;
				}
			}
			// Without ALL_PADS the method reports 0 even though the base load succeeded.
			if (allElement == null)
				return 0;
			// Rebuilds the ALL_PADS summary from the loaded pads, and the module settings from
			// INIT_SCRIPT.
			foreach (Element e in elementList) {
				if (e.name.IndexOf ("PAD") == 0) {
					// Pad index comes from the name: "PAD5" gives 5 - 1 = 4.
					int i = int.Parse (e.name.Substring (3)) - 1;
					Setting setting = e.settings.getSettingWithName ("Function");
					// A pad without a Function setting is treated as a note pad.
					if (setting == null || setting.value.Equals ("Note")) {
						if (padNote == -1) {
							// The first note pad fixes the baseline: PAD1 with note 36 gives 36 -
							// 0 = 36, and PAD3 with note 40 would give 38.
							padNote = e.settings.getIntValueOfSetting ("Note") - i;
							padNoteChannel = e.settings.getIntValueOfSetting ("NoteChannel");
							padVelocityMin = (int)e.settings.getMinValueOfSetting ("NoteVelocity");
							padVelocityMax = (int)e.settings.getMaxValueOfSetting ("NoteVelocity");
							allElement.settings.setIntValueOfSetting ("Note", padNote);
							allElement.settings.setIntValueOfSetting ("NoteChannel", padNoteChannel);
							allElement.settings.setMinValueOfSetting ("NoteVelocity", padVelocityMin);
							allElement.settings.setMaxValueOfSetting ("NoteVelocity", padVelocityMax);
							// The module's pressure range is inferred from this first note pad
							// alone.
							if (e.settings.getMaxValueOfSetting ("Dynamic") == DYNAMIC_PAD_LOW)
								settings.setValueOfSetting ("Dynamic", "Low");
							else
								settings.setValueOfSetting ("Dynamic", "High");
						} else {
							// Later pads must follow the baseline: with baseline 36, PAD5 must
							// hold 36 + 4 = 40, otherwise the shared note is blanked; a different
							// channel or velocity range blanks those fields.
							if (e.settings.getIntValueOfSetting ("Note") != padNote + i)
								allElement.settings.setValueOfSetting ("Note", "");
							if (e.settings.getIntValueOfSetting ("NoteChannel") != padNoteChannel)
								allElement.settings.setValueOfSetting ("NoteChannel", "");
							if (e.settings.getMinValueOfSetting ("NoteVelocity") != padVelocityMin || e.settings.getMaxValueOfSetting ("NoteVelocity") != padVelocityMax)
								allElement.settings.setValueOfSetting ("NoteVelocity", "");
						}
					} else {
						// A pad not in note mode blanks all three shared fields, and setting
						// padNote to 0 means no later pad can become a new baseline; later pads
						// only go through the comparison branch.
						padNote = 0;
						allElement.settings.setValueOfSetting ("Note", "");
						allElement.settings.setValueOfSetting ("NoteChannel", "");
						allElement.settings.setValueOfSetting ("NoteVelocity", "");
					}
				} else if (e.name.IndexOf("INIT_SCRIPT") == 0) {
				    ElementScript script = (ElementScript)e;
					// Both flags are reset first, so they end up on only if the script contains
					// the matching entry.
					settings.setIntValueOfSetting ("Vibrato", 0);
					settings.setIntValueOfSetting ("Aftertouch", 0);

					string str = script.script;
					// Bytes are indexed with the string length, which lines up for the ASCII text
					// written by getMidiDescription.
					byte[] datas = System.Text.Encoding.UTF8.GetBytes (str);
					int iStart = 0;
					while (str.Length > 0) {
						int scriptParameter = 0;
						// Skips to the '.' before the parameter number, then steps past it.
						while (iStart < str.Length) {
							if (datas [iStart] == (byte)'.')
								break;
							iStart++;
						}
						iStart++;
						// Reads the decimal parameter number; it ends at the first non-digit,
						// normally '='.
						while (iStart < str.Length) {
							if (datas[iStart] < '0' || datas[iStart] > '9')
								break;
							scriptParameter *= 10;
							scriptParameter += (datas[iStart] - '0');
							iStart++;
						}
						// Unknown parameter numbers fall through the switch and are ignored.
						switch ((MidiObject.SCRIPT_PARAMETERS)scriptParameter) {
						case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X:
							int amplitude = 0;
							// Steps over the '=' before reading the amplitude digits, so
							// "*.<LIMIT_X>=8192;" gives 8192.
							iStart++;
							while (iStart < str.Length) {
								if (datas[iStart] < '0' || datas[iStart] > '9')
									break;
								amplitude *= 10;
								amplitude += (datas[iStart] - '0');
								iStart++;
							}
							settings.setMaxValueOfSetting ("VibratoValue", amplitude);
							break;
						case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X:
							settings.setIntValueOfSetting ("Vibrato", 1);
							break;
						case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH:
							settings.setIntValueOfSetting ("Aftertouch", 1);
							settings.setValueOfSetting ("AftertouchType", "Polyphonic");
							break;
						case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH:
							settings.setIntValueOfSetting ("Aftertouch", 1);
							settings.setValueOfSetting ("AftertouchType", "Channel");
							break;
						}
						// Moves to the ';' ending the entry; the next pass searches for '.' from
						// there.
						while (iStart < str.Length) {
							if (datas [iStart] == (byte)';')
								break;
							iStart++;
						}
						// Reaching the end without another ';' ends parsing.
						if (iStart >= str.Length)
							break;
					}
				}
			}
			return size;
		}

		/// <summary>
		/// Sets full privileges status to this module.
		/// </summary>
		/// <param name="value">Privileges</param>
		public override void setFullPrivileges(bool value)
		{
			// Colour names and labels pair up by position: the first colour is shown as "Water",
			// the second as "Fire".
			string[] authorizedColors = { "Pantone3245C", "Pantone172C" };
			string[] labels = new string[] { "Water", "Fire" };

			// build string[] values from authorizedColors
			List<string> values = new List<string>();
			foreach(string name in authorizedColors) {
				// Each name is turned into its colour id and stored as text, the form the Color
				// combobox values use.
				string colorId = Utils.stringFromInteger (getColorIdWithName (name));
				values.Add (colorId);
			}

			// Replaces the Color combobox choices, so it needs the setting to exist already, which
			// initModule ensures.
			settings.setValuesOfSetting ("Color", values.ToArray (), labels);
		}

		/// <summary>
		/// Gets the title of this module.
		/// </summary>
		/// <value>title.</value>
		public override string title { get { return "Play Drum"; } }
		/// <summary>
		/// Gets the slot number of this module.
		/// </summary>
		/// <value>slot number.</value>
		public override int slotNbr { get { return 3; } }
		/// <summary>
		/// Gets the position of the module tag on the module.
		/// </summary>
		/// <value>position of the module tag on the module.</value>
		public override int tagPosition { get { return (int)TagPosition.POSITION_RIGHT_BOTTOM; } }
		/// <summary>
		/// Gets the summary.
		/// </summary>
		/// <value>summary.</value>
		public override string summary {
			// Fixed descriptive text.
			get {
				return "12 sensitive pads to play drums or percussions. A bubble and an area to control effects. A play and a record button to launch and capture tracks.";
			}
		}

		/// <summary>
		/// Gets the default color of this module.
		/// </summary>
		/// <value>default color.</value>
		public override int defaultColor { get { return getColorIdWithName("Pantone3245C"); } }

		/// <summary>
		/// Gets the midi structure of this module.
		/// </summary>
		/// <value>midi structure.</value>
		protected override MidiStructureComponent[] getMidiStructure()
		{
			// Order sets element ids: the element with elementId n takes the name at index n - 1,
			// and initModule creates them in exactly this order; ALL_PADS and the area background
			// are not listed and get no id. BUTTON1 and BUTTON2 are pad elements despite their
			// names.
			MidiStructureComponent[] data = {
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD1"), 
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD2"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD3"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD4"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD5"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD6"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD7"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD8"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD9"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD10"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD11"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD12"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "OCTAVE-"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "OCTAVE+"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON1"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON2"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "AREA"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_SCRIPT, "INIT_SCRIPT")
            };

			// A new array is built on each call, and initModule calls this once per element it
			// names.
			return data;
		}

		/// <summary>
		/// Inits this module.
		/// </summary>
		protected override void initModule()
		{
			// create settings
			int noteChannel = 0x01;
			// cc and pc count up per pad, giving the twelve pads CC 0 to 11 and program change 0
			// to 11.
			int cc = 0;
			int pc = 0;
			// First pad note; row-major filling gives PAD1 to PAD12 notes 36 to 47.
			int padNote = 36;
			// Function pads take CC 14 and 15 and program change 0 and 1.
			int buttonControlChange = 14;
			int buttonProgramChange = 0;

			int areaChannel = 1;

			// Each enum serves as both values and labels, so stored values equal the shown text
			// that other methods compare against ("Low", "Polyphonic", "1-8").
			string[] aftertouchTypeEnum = { "Polyphonic", "Channel" };
			string[] dynamicTypeEnum = { "Low", "High" };
			string[] mpeChannelsEnum = { "1-16", "1-8", "9-16" };

			// create "color" setting
			Setting colorSetting = new SettingCellCombobox ("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
			// Starts with one placeholder entry; setFullPrivileges then replaces the choices,
			// which is why it runs after addSetting.
			settings.addSetting(colorSetting);
			setFullPrivileges(fullPrivileges);

			// create "locked" setting
			Setting lockedSetting = new SettingCellCheckbox("ReadOnly", "Locked", 0);
			// The remaining checkboxes are the module settings read by updateModuleView,
			// settingDidChange and getMidiDescription.
			settings.addSetting(lockedSetting);

			// create "vibrato" setting
			settings.addSetting(new SettingCellCheckbox ("Vibrato", "Vibrato", 0));

			// create "aftertouch" setting
			settings.addSetting(new SettingCellCheckbox ("Aftertouch", "Aftertouch", 0));

			// create "mpe" setting
			settings.addSetting(new SettingCellCheckbox ("MPE", "MPE", 0));

			// create "expert" setting
			settings.addSetting(new SettingCellCheckbox ("Expert", "Custom mapping", 0));

			// create advanced category
			Setting advancedCategory = new SettingCellCategory ("Advanced", "Advanced settings");
			// The advanced category holds settings that getMidiDescription copies into elements or
			// header bits.
			settings.addSetting(advancedCategory);

			// create "dynamic" setting
			advancedCategory.addSetting(new SettingCellCombobox ("Dynamic", "Pressure range", dynamicTypeEnum, dynamicTypeEnum, "Low"));

			// create "channel" setting
			advancedCategory.addSetting(new SettingCellCombobox ("MpeChannels", "MPE Channels", mpeChannelsEnum, mpeChannelsEnum, "1-16"));

			// create "type" setting
			advancedCategory.addSetting(new SettingCellCombobox ("AftertouchType", "Aftertouch", aftertouchTypeEnum, aftertouchTypeEnum, "Channel"));

			// create "amplitude" setting
			advancedCategory.addSetting(new SettingCellSlider ("VibratoValue", "Vibrato", 8192, 1024));

			// Add elements
			// tiles
			int elementId = 0x01;
			// Element ids start at 1 and increase across all element kinds, keeping them aligned
			// with getMidiStructure.
			int note = padNote;
			// Rows outer, columns inner, so PAD1 to PAD4 form the top row and PAD5 starts the
			// second.
			for (int i = 0; i < POP_PADS_PAD_NBR_Y [versionIndex]; i++) {
				for (int j = 0; j < POP_PADS_PAD_NBR_X [versionIndex]; j++) {
					PadOptions padOptions = new PadOptions ();
					padOptions.function.value = "Note";
					padOptions.note.value = note++;
					padOptions.noteChannel.value = noteChannel;
					padOptions.noteVelocity.limitMin = 1;
					padOptions.noteVelocity.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
					padOptions.noteVelocity.valueMin = 50;
					padOptions.noteVelocity.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
					padOptions.cc.value = cc++;
					padOptions.ccChannel.value = noteChannel;
					padOptions.ccRange.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
					padOptions.ccRange.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
					padOptions.ccRange.valueMin = 50;
					padOptions.ccRange.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
					padOptions.ccDirection.value = "Natural";
					padOptions.pc.value = pc++;
					padOptions.pcChannel.value = noteChannel;
					padOptions.pitchbendChannel.value = noteChannel;
					padOptions.pitchbendRange.limitMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
					padOptions.pitchbendRange.valueMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
					padOptions.pitchbendDirection.value = "Up";
					padOptions.scriptTarget.value = "l3";
					padOptions.scriptChannel.enable = true;
					// Script channel follows the column: columns 0 to 3 get channels 1 to 4 in
					// every row.
					padOptions.scriptChannelValue.value = noteChannel + j;
					padOptions.scriptVibrato.enable = true;
					padOptions.scriptPolyAftertouch.enable = true;
					padOptions.scriptChannelAftertouch.enable = true;

					ElementPad element = new ElementPad (padOptions);
					// Name is taken from getMidiStructure by id, e.g. id 5 gives "PAD5".
					element.name = getMidiStructure () [elementId - 1].name;
					element.elementId = elementId++;
					element.layerNbr = 3;
					element.z = 0;
					element.depth = 40;
					Rect rect = new Rect ();

					rect.X = POP_PADS_PAD_BORDER_SIZE_X_MM [versionIndex] + j * POP_PADS_PAD_PITCH_X_MM [versionIndex];
					rect.Y = POP_PADS_PAD_BORDER_SIZE_Y_MM [versionIndex] + i * POP_PADS_PAD_PITCH_Y_MM [versionIndex];
					rect.Width = POP_PADS_PAD_WIDTH_MM [versionIndex];
					rect.Height = POP_PADS_PAD_HEIGHT_MM [versionIndex];
					element.dimensionMM = rect;

					rect = new Rect ();
					rect.X = POP_PADS_PAD_BORDER_SIZE_X_MM [versionIndex] + j * POP_PADS_PAD_PITCH_X_MM [versionIndex] + POP_PADS_PAD_TOUCH_MARGIN_MM [versionIndex];
					rect.Y = POP_PADS_PAD_BORDER_SIZE_Y_MM [versionIndex] + i * POP_PADS_PAD_PITCH_Y_MM [versionIndex] + POP_PADS_PAD_TOUCH_MARGIN_MM [versionIndex];
					rect.Width = POP_PADS_PAD_WIDTH_MM [versionIndex] - 2 * POP_PADS_PAD_TOUCH_MARGIN_MM [versionIndex];
					rect.Height = POP_PADS_PAD_HEIGHT_MM [versionIndex] - 2 * POP_PADS_PAD_TOUCH_MARGIN_MM [versionIndex];
					element.touchAreaMM = rect;
					element.radiusMM = 4.5;

					element.isColorizable = true;
					// Starts disabled to match Expert off, where ALL_PADS is the editable one.
					element.disabled = true;
					addElement (element);
				}
			}
			// all pads
			PadOptions allPadsOptions = new PadOptions ();
			allPadsOptions.note.value = padNote;
			allPadsOptions.noteChannel.value = noteChannel;
			allPadsOptions.noteVelocity.limitMin = 1;
			allPadsOptions.noteVelocity.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			allPadsOptions.noteVelocity.valueMin = 50;
			allPadsOptions.noteVelocity.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			ElementPad allPadsElement = new ElementPad (allPadsOptions);
			allPadsElement.name = "ALL_PADS";
			Rect allPadsRect = new Rect ();
			allPadsRect.X = POP_PADS_PAD_BORDER_SIZE_X_MM [versionIndex];
			allPadsRect.Y = POP_PADS_PAD_BORDER_SIZE_Y_MM [versionIndex];
			// Spans the whole grid: (4 - 1) * 28.75 + 25 = 111.25 mm wide and (3 - 1) * 28.75 + 25
			// = 82.5 mm high.
			allPadsRect.Width = (POP_PADS_PAD_NBR_X [versionIndex] - 1) * POP_PADS_PAD_PITCH_X_MM [versionIndex] + POP_PADS_PAD_WIDTH_MM [versionIndex];
			allPadsRect.Height = (POP_PADS_PAD_NBR_Y [versionIndex] - 1) * POP_PADS_PAD_PITCH_Y_MM [versionIndex] + POP_PADS_PAD_HEIGHT_MM [versionIndex];
			allPadsElement.dimensionMM = allPadsRect;
			allPadsElement.radiusMM = 4.5;
			allPadsElement.isColorizable = false;
			allPadsElement.invisible = true;
			allPadsElement.disabled = false;
			allPadsElement.noMidi = true;
			addElement (allPadsElement);
			// Relabelled because this value is PAD1's note, from which the others count up.
			Setting noteOptionSetting = allPadsElement.settings.getSettingWithName ("Note"); noteOptionSetting.dictionary ["Title"] = "First note";

			// octave buttons
			for (int i = 0; i < POP_PADS_OCTAVE_BUTTON_NBR [versionIndex]; i++) {
				// Ids 13 and 14 give OCTAVE- and OCTAVE+; their script text is set in
				// getMidiDescription.
				ElementButton element = new ElementButton (null);
				element.name = getMidiStructure () [elementId - 1].name;
				element.elementId = elementId++;
				element.layerNbr = 1;
				element.z = 0;
				element.depth = 40;
				Rect rect = new Rect ();
				rect.X = POP_PADS_OCTAVE_BUTTON_BORDER_SIZE_X_MM [versionIndex] + i * POP_PADS_OCTAVE_BUTTON_PITCH_MM [versionIndex];
				rect.Y = POP_PADS_OCTAVE_BUTTON_BORDER_SIZE_Y_MM [versionIndex];
				rect.Width = POP_PADS_BUTTON_WIDTH_MM [versionIndex];
				rect.Height = POP_PADS_BUTTON_HEIGHT_MM [versionIndex];
				element.dimensionMM = rect;
				// Buttons use their full rectangle as touch area, with no margin.
				element.touchAreaMM = rect;
				element.radiusMM = 3;
				element.isColorizable = true;
				// Excluded from backup and disabled, like the script element.
				element.noBackup = true;
				element.disabled = true;
				addElement (element);
			}
			// function buttons
			for (int i = 0; i < POP_PADS_FUNCTION_BUTTON_NBR [versionIndex]; i++) {
				// Function pads are set up like grid pads, but send notes 1 and 0 at a fixed full
				// velocity.
				PadOptions padOptions = new PadOptions ();
				padOptions.function.value = "Note";
				if(i == 0)
					padOptions.note.value = 1;
				else
					padOptions.note.value = 0;
				padOptions.noteChannel.value = noteChannel;
				padOptions.noteVelocity.limitMin = 1;
				padOptions.noteVelocity.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
				padOptions.noteVelocity.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
				padOptions.noteVelocity.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
				// Velocity is pinned to the maximum and its setting turned off.
				padOptions.noteVelocity.enable = false;
				padOptions.cc.value = buttonControlChange++;
				padOptions.ccChannel.value = noteChannel;
				padOptions.ccRange.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
				padOptions.ccRange.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
				padOptions.ccRange.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
				padOptions.ccRange.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
				padOptions.ccDirection.value = "Natural";
				padOptions.pc.value = buttonProgramChange++;
				padOptions.pcChannel.value = noteChannel;
				padOptions.pitchbendChannel.value = noteChannel;
				padOptions.pitchbendRange.limitMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
				padOptions.pitchbendRange.valueMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
				padOptions.pitchbendDirection.value = "Up";
				padOptions.scriptTarget.value = "l3";
				padOptions.scriptChannel.enable = true;
				// Script channels 1 and 2 for the two function pads.
				padOptions.scriptChannelValue.value = noteChannel + i;
				padOptions.scriptVibrato.enable = true;
				padOptions.scriptPolyAftertouch.enable = true;
				padOptions.scriptChannelAftertouch.enable = true;

				ElementPad element = new ElementPad(padOptions);
				// Ids 15 and 16 give BUTTON1 and BUTTON2.
				element.name = getMidiStructure () [elementId - 1].name;
				element.elementId = elementId++;
				element.layerNbr = 1;
				element.z = 0;
				element.depth = 40;
				Rect rect = new Rect ();
				rect.X = POP_PADS_FUNCTION_BUTTON_BORDER_SIZE_X_MM [versionIndex] + i * POP_PADS_FUNCTION_BUTTON_PITCH_MM [versionIndex];
				rect.Y = POP_PADS_FUNCTION_BUTTON_BORDER_SIZE_Y_MM [versionIndex];
				rect.Width = POP_PADS_BUTTON_WIDTH_MM [versionIndex];
				rect.Height = POP_PADS_BUTTON_HEIGHT_MM [versionIndex];
				element.dimensionMM = rect;
				element.touchAreaMM = rect;
				element.radiusMM = 3;
				element.isColorizable = true;
				element.disabled = false;
				addElement (element);
			}
			// bubble
			AreaOptions bubbleOptions = new AreaOptions ();
			bubbleOptions.type.value = "BUBBLE";
			bubbleOptions.enableX.value = 0;
			bubbleOptions.channelX.value = noteChannel;
			bubbleOptions.controlX.value = 75;
			bubbleOptions.rangeX.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			bubbleOptions.rangeX.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			bubbleOptions.rangeX.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			bubbleOptions.rangeX.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			bubbleOptions.directionX.value = "Natural";
			bubbleOptions.startValueX.value = 64; // middle

			bubbleOptions.enableY.value = 0;
			bubbleOptions.channelY.value = noteChannel;
			bubbleOptions.controlY.value = 76;
			bubbleOptions.rangeY.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			bubbleOptions.rangeY.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			bubbleOptions.rangeY.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			bubbleOptions.rangeY.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			bubbleOptions.directionY.value = "Natural";
			bubbleOptions.startValueY.value = 64; // middle

			bubbleOptions.enableZ.value = 1;
			bubbleOptions.channelZ.value = noteChannel;
			bubbleOptions.controlZ.value = 1;
			bubbleOptions.rangeZ.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			bubbleOptions.rangeZ.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			bubbleOptions.rangeZ.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			bubbleOptions.rangeZ.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			bubbleOptions.directionZ.value = "Natural";

			ElementArea bubbleElement = new ElementArea(bubbleOptions);
			// Id 17 gives "BUBBLE".
			bubbleElement.name = getMidiStructure () [elementId - 1].name;
			bubbleElement.elementId = elementId++;
			// Sits on its own layer, raised by z 20 with depth 127.
			bubbleElement.layerNbr = 4;
			bubbleElement.z = 20;
			bubbleElement.depth = 127;
			Rect bubbleRect = new Rect();
			bubbleRect.X = POP_PADS_BUBBLE_BORDER_SIZE_X_MM [versionIndex];
			bubbleRect.Y = POP_PADS_BUBBLE_BORDER_SIZE_Y_MM [versionIndex];
			bubbleRect.Width = POP_PADS_BUBBLE_WIDTH_MM [versionIndex];
			bubbleRect.Height = POP_PADS_BUBBLE_HEIGHT_MM [versionIndex];
			bubbleElement.dimensionMM = bubbleRect;
			bubbleRect = new Rect ();
			bubbleRect.X = POP_PADS_BUBBLE_BORDER_SIZE_X_MM [versionIndex] + POP_PADS_BUBBLE_TOUCH_MARGIN_MM [versionIndex];
			bubbleRect.Y = POP_PADS_BUBBLE_BORDER_SIZE_Y_MM [versionIndex] + POP_PADS_BUBBLE_TOUCH_MARGIN_MM [versionIndex];
			bubbleRect.Width = POP_PADS_BUBBLE_WIDTH_MM [versionIndex] - 2 * POP_PADS_BUBBLE_TOUCH_MARGIN_MM [versionIndex];
			bubbleRect.Height = POP_PADS_BUBBLE_HEIGHT_MM [versionIndex] - 2 * POP_PADS_BUBBLE_TOUCH_MARGIN_MM [versionIndex];
			bubbleElement.touchAreaMM = bubbleRect;
			// The 90 mm radius is larger than half the 18 mm width.
			bubbleElement.radiusMM = 90;
			bubbleElement.isColorizable = true;
			addElement(bubbleElement);

			// area background
			Element areaBackgroundElement = new Element();
			Rect areaBackgroundRect = new Rect();
			areaBackgroundRect.X = POP_PADS_AREA_BACKGROUND_X_MM [versionIndex];
			areaBackgroundRect.Y = POP_PADS_AREA_BACKGROUND_Y_MM [versionIndex];
			areaBackgroundRect.Width = POP_PADS_AREA_BACKGROUND_WIDTH_MM [versionIndex];
			areaBackgroundRect.Height = POP_PADS_AREA_BACKGROUND_HEIGHT_MM [versionIndex];
			areaBackgroundElement.dimensionMM = areaBackgroundRect;
			areaBackgroundElement.isColorizable = true;
			areaBackgroundElement.radiusMM = 4.5;
			addBackgroundElement (areaBackgroundElement);

			// area
			AreaOptions areaOptions = new AreaOptions ();
			areaOptions.enableX.value = 1;
			areaOptions.channelX.value = areaChannel;
			areaOptions.controlX.value = 12;
			areaOptions.rangeX.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			areaOptions.rangeX.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			areaOptions.rangeX.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			areaOptions.rangeX.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			areaOptions.directionX.value = "Natural";
			areaOptions.modeX.value = "Absolute";
			areaOptions.demultiplierX.value = 2;
			areaOptions.enableCC14BitsX.value = 0;
			// The fine CC for 14-bit mode is prepared as the next number (13 for X, 14 for Y),
			// with 14-bit mode off.
			areaOptions.ccFineX.value = areaOptions.controlX.value + 1;

			areaOptions.enableY.value = 1;
			areaOptions.channelY.value = areaChannel;
			areaOptions.controlY.value = 13;
			areaOptions.rangeY.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			areaOptions.rangeY.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			areaOptions.rangeY.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			areaOptions.rangeY.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			areaOptions.directionY.value = "Natural";
			areaOptions.modeY.value = "Absolute";
			areaOptions.demultiplierY.value = 2;
			areaOptions.enableCC14BitsY.value = 0;
			areaOptions.ccFineY.value = areaOptions.controlY.value + 1;

			areaOptions.enableZ.value = 1;
			areaOptions.channelZ.value = areaChannel;
			areaOptions.controlZ.value = 80;
			areaOptions.rangeZ.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
			areaOptions.rangeZ.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			// Z starts its range at the maximum value as well.
			areaOptions.rangeZ.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			areaOptions.rangeZ.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
			areaOptions.directionZ.value = "Natural";

			ElementArea areaElement = new ElementArea(areaOptions);
			// Id 18 gives "AREA".
			areaElement.name = getMidiStructure () [elementId - 1].name;
			areaElement.elementId = elementId++;
			areaElement.layerNbr = 1;
			areaElement.z = 0;
			areaElement.depth = 40;
			Rect areaRect = new Rect();
			areaRect.X = POP_PADS_AREA_X_MM [versionIndex];
			areaRect.Y = POP_PADS_AREA_Y_MM [versionIndex];
			areaRect.Width = POP_PADS_AREA_WIDTH_MM [versionIndex];
			areaRect.Height = POP_PADS_AREA_HEIGHT_MM [versionIndex];
			areaElement.dimensionMM = areaRect;
			areaRect = new Rect ();
			areaRect.X = POP_PADS_AREA_X_MM [versionIndex] + POP_PADS_AREA_TOUCH_MARGIN_MM [versionIndex];
			areaRect.Y = POP_PADS_AREA_Y_MM [versionIndex] + POP_PADS_AREA_TOUCH_MARGIN_MM [versionIndex];
			areaRect.Width = POP_PADS_AREA_WIDTH_MM [versionIndex] - 2 * POP_PADS_AREA_TOUCH_MARGIN_MM [versionIndex];
			areaRect.Height = POP_PADS_AREA_HEIGHT_MM [versionIndex] - 2 * POP_PADS_AREA_TOUCH_MARGIN_MM [versionIndex];
			areaElement.touchAreaMM = areaRect;
			areaElement.radiusMM = 1.5;
			areaElement.isColorizable = false;
			addElement(areaElement);

			// script
			ElementScript script = new ElementScript (null);
			script.name = getMidiStructure () [elementId - 1].name;
			script.elementId = elementId++;
			// Disabled and excluded from backup.
			script.disabled = true;
			script.noBackup = true;
			addElement(script);
		}
	}
}
