/*
 * Builds a fixed layout for an audio pad module and converts it to and from its binary MIDI
 * description. The constructor finds the requested version in the version table. It then fills in
 * settings and elements, taking each element's name from getMidiStructure by the running counter
 * cpt. Because of that, elements must be added in exactly the order of that list. Before saving,
 * getMidiDescription copies the module's Dynamic choice into every PETAL element and patches the
 * header bytes. loadMidiData reads that choice back from the petals.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Runtime.InteropServices;

namespace editor
{
	public class PopAudio : Module
	{
        public override string title { get { return "Play Audio"; } }

        /// <summary>
        /// Table of accepted module versions. Its position is versionIndex, which then indexes
        /// every per-version geometry and note array below, so each of those arrays needs an entry
        /// at every position this table has.
        /// </summary>
        byte[] POP_AUDIO_VERSION = { 3 };
        /// <summary>
        /// Written into the header by getMidiDescription and stored as the module revision in the
        /// constructor.
        /// </summary>
        byte POP_AUDIO_REVISION = 1;

        /// <summary>
        /// Each of these single-entry arrays is read only at versionIndex, so version 3 (index 0)
        /// is the only one that yields geometry.
        /// </summary>
        double[] POP_AUDIO_PRESET_BUTTON_WIDTH_MM =				{14 };
        double[] POP_AUDIO_PRESET_BUTTON_HEIGHT_MM =			{14 };
        byte[] POP_AUDIO_PRESET_BUTTON_NBR =					{ 3 };
        byte[] POP_AUDIO_PRESET_BUTTON_START_NOTE =				{ 2 };
        /// <summary>
        /// Left and top offsets, in millimetres, of the slot above the first preset button. The
        /// random button uses this slot directly, and preset i sits (i + 1) pitches lower.
        /// </summary>
        double[] POP_AUDIO_PRESET_BUTTON_BORDER_SIZE_X_MM =		{11.5f };
        double[] POP_AUDIO_PRESET_BUTTON_BORDER_SIZE_Y_MM =		{10.75f };
        /// <summary>
        /// Vertical step between stacked preset slots. For example, preset 1 at i = 0 has Y = 10.75
        /// + 18.5 = 29.25 mm.
        /// </summary>
        double[] POP_AUDIO_PRESET_BUTTON_PITCH_MM =				{18.5f};

        /// <summary>
        /// The FX on/off pad sends this single note. No loop adds to it.
        /// </summary>
        byte[] POP_AUDIO_FXONOFF_BUTTON_START_NOTE = { 5 };
        double[] POP_AUDIO_FXONOFF_BUTTON_WIDTH_MM =			{14 };
        double[] POP_AUDIO_FXONOFF_BUTTON_HEIGHT_MM =			{14 };
        /// <summary>
        /// Drawn position of the FX pad. Its touch area is inset from this by the shrink offset on
        /// every side.
        /// </summary>
        double[] POP_AUDIO_FXONOFF_BUTTON_BORDER_SIZE_X_MM =	{71.75f};
        double[] POP_AUDIO_FXONOFF_BUTTON_BORDER_SIZE_Y_MM =	{38.5f };
        /// <summary>
        /// Millimetres removed from each edge of the FX touch area. The 14 mm square becomes (71.75
        /// + 3, 38.5 + 3), 8 by 8 mm.
        /// </summary>
        double[] POP_AUDIO_FXONOFF_BUTTON_TOUCHAREA_SHRINK_OFFSET = { 3 };

        /// <summary>
        /// Play and record notes are set in initModule as 1 - i, so this value does not enter the
        /// pad options.
        /// </summary>
        byte[] POP_AUDIO_PLAYREC_BUTTON_START_NOTE = { 0 };
        double[] POP_AUDIO_PLAYREC_BUTTON_WIDTH_MM =			{16 };
        double[] POP_AUDIO_PLAYREC_BUTTON_HEIGHT_MM =			{16 };
        byte[] POP_AUDIO_PLAYREC_BUTTON_NBR =					{ 2};
        /// <summary>
        /// Horizontal origin of the play/record row. Each later button shifts right by one pitch.
        /// </summary>
        double[] POP_AUDIO_PLAYREC_BUTTON_BORDER_SIZE_X_MM =	{126.63 };
        double[] POP_AUDIO_PLAYREC_BUTTON_BORDER_SIZE_Y_MM =	{14.5f };
        /// <summary>
        /// Record at i = 1 lands at X = 126.63 + 25 = 151.63 mm.
        /// </summary>
        double[] POP_AUDIO_PLAYREC_BUTTON_PITCH_MM =			{25};

        public PopAudio()
        {
        }
        /// <summary>
        /// Matches the requested version against POP_AUDIO_VERSION. If a match is found, the full
        /// layout is built. Otherwise the module is marked invalid and only the base initialisation
        /// runs, so no elements are added and updateModuleView later does nothing.
        /// </summary>
        public PopAudio(int type, int version, int options) : base(type, version, options)
        {
            // Revision is assigned before initModule so the layout is built with it already set.
            revision = POP_AUDIO_REVISION;
            // -1 marks "not found". Leaving it would make every table lookup in initModule throw,
            // which is why initModule is skipped in that case.
            versionIndex = -1;
            for(int i= 0; i < POP_AUDIO_VERSION.Length; i++)
            {
                if (version == POP_AUDIO_VERSION[i])
                {
                    versionIndex = i;
                    break;
                }
            }
            if (versionIndex != -1)
            {
                initModule();
            }
            else
            {
                invalid = true;
                // The base version is called directly, bypassing this class's override, because
                // that override indexes the tables with versionIndex.
                base.initModule();
            }
        }
        /// <summary>
        /// Creates the module settings, then adds 16 elements in the same order as
        /// getMidiStructure. Every element takes its name from entry cpt - 1 and the id cpt.
        /// Reordering blocks here without reordering getMidiStructure would give elements the wrong
        /// names, and adding elements beyond the 16 entries would index past the list.
        /// </summary>
        protected override void initModule()
        {
            // Every note, CC, program change and axis channel below uses channel 13. controlIndex
            // and programIndex grow by one per pad, across all pads. This gives CCs 14-16 and PCs
            // 0-2 to the presets, CC 17 and PC 3 to FX, and CCs 18-19 and PCs 4-5 to play and
            // record.
            int channelIndex = 13;
            int controlIndex = 14;
            int programIndex = 0;
            string[] dynamicRange = { "Low", "High" };

            // The Color combobox starts with a single placeholder entry. It must be added before
            // setFullPrivileges runs, because that method replaces the values of the setting named
            // "Color".
            Setting settingCellColorSwap = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            settings.addSetting(settingCellColorSwap);
            setFullPrivileges(fullPrivileges);


            Setting settingLocked = new SettingCellCheckbox("ReadOnly", "Locked", 0/*0 = unchecked / 1 = checked*/);
            settings.addSetting(settingLocked);

            Setting settingAdv = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(settingAdv);

            // Module-level choice between Low and High. The petals do not read it while editing;
            // getMidiDescription copies it into each petal's own Dynamic setting just before
            // saving.
            Setting settingDynamic = new SettingCellCombobox("Dynamic", "Pressure range", dynamicRange, dynamicRange, "Low");
            settingAdv.addSetting(settingDynamic);


            // PRESET BUTTONS
            int cpt = 1;

            // Three preset pads send notes 2, 3 and 4. Their script channel values are 13, 14 and
            // 15, because the channel is offset by i.
            for (int i = 0; i< POP_AUDIO_PRESET_BUTTON_NBR[versionIndex]; i++)
            {
                ElementPad element = new ElementPad(
                      new PadOptions()
                      {
                          function = { value = "Note" },
                          note = { value = POP_AUDIO_PRESET_BUTTON_START_NOTE[versionIndex] + i },
                          noteChannel = { value = channelIndex },
                          noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 127, valueMax = 127, enable = false },
                          cc = { value = controlIndex++ },
                          ccChannel = { value = channelIndex },
                          ccRange = { limitMin = 0, limitMax = 127, valueMin = 127, valueMax = 127 },
                          ccDirection = { value = "Natural" },
                          pc = { value = programIndex++ },
                          pcChannel = { value = channelIndex },
                          scriptTarget = { value = "l{1,2}" },
                          scriptChannel = { enable = true },
                          scriptChannelValue = { value = channelIndex + i }
                      }
                  );
                // cpt starts at 1, so the first preset is named BTN_PRESET_1 and gets element id
                // 1.
                element.name = getMidiStructure()[cpt - 1].name;
                element.elementId = cpt++;
                element.layerNbr = 3;
                element.z = 0;
                element.depth = 40;

                Rect rect = new Rect();
                rect.X = POP_AUDIO_PRESET_BUTTON_BORDER_SIZE_X_MM[versionIndex];
                // The (i + 1) factor leaves the top slot at Y = 10.75 free for the random button.
                // Presets fall at 29.25, 47.75 and 66.25 mm.
                rect.Y = POP_AUDIO_PRESET_BUTTON_BORDER_SIZE_Y_MM[versionIndex] + (i + 1 ) * POP_AUDIO_PRESET_BUTTON_PITCH_MM[versionIndex];
                rect.Width = POP_AUDIO_PRESET_BUTTON_WIDTH_MM[versionIndex];
                rect.Height = POP_AUDIO_PRESET_BUTTON_HEIGHT_MM[versionIndex];
                element.dimensionMM = rect;
                // Drawn area and touch area share one Rect, so the whole button is touchable.
                element.touchAreaMM = rect;
                element.radiusMM = 90;
                element.isColorizable = true;
                element.disabled = false;

                addElement(element);
            }

            // BTN_PRESET_RAND
            {
                // Element 4, BTN_PRESET_RAND. It is built without pad options and starts disabled.
                // noBackup is set on it, and its script is assigned only at save time in
                // getMidiDescription.
                ElementButton element = new ElementButton(null);
                element.name = getMidiStructure()[cpt - 1].name;
                element.elementId = cpt++;
                element.layerNbr = 3;
                element.z = 0;
                element.depth = 40;

                Rect rect = new Rect();
                rect.X = POP_AUDIO_PRESET_BUTTON_BORDER_SIZE_X_MM[versionIndex];
                // Y has no pitch term, so this button takes the slot above preset 1.
                rect.Y = POP_AUDIO_PRESET_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
                rect.Width = POP_AUDIO_PRESET_BUTTON_WIDTH_MM[versionIndex];
                rect.Height = POP_AUDIO_PRESET_BUTTON_HEIGHT_MM[versionIndex];
                element.dimensionMM = rect;
                element.touchAreaMM = rect;
                element.radiusMM = 3;
                element.isColorizable = true;
                element.noBackup = true;
                element.disabled = true;
                addElement(element);
            }

            // FXONOFF BUTTON
            {
                // Element 5, BTN_EFFECT_ONOFF, on layer 2 like the second petal ring. It consumes
                // CC 17 and PC 3 from the shared counters.
                ElementPad element = new ElementPad(
                      new PadOptions()
                      {
                          function = { value = "Note" },
                          note = { value = POP_AUDIO_FXONOFF_BUTTON_START_NOTE[versionIndex] },
                          noteChannel = { value = channelIndex },
                          noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 127, valueMax = 127, enable = false },
                          cc = { value = controlIndex++ },
                          ccChannel = { value = channelIndex },
                          ccRange = { limitMin = 0, limitMax = 127, valueMin = 127, valueMax = 127 },
                          ccDirection = { value = "Natural" },
                          pc = { value = programIndex++ },
                          pcChannel = { value = channelIndex }
                      }
                  );
                element.name = getMidiStructure()[cpt - 1].name;
                element.elementId = cpt++;
                element.layerNbr = 2;
                element.z = 0;
                element.depth = 40;

                Rect rect = new Rect();
                rect.X = POP_AUDIO_FXONOFF_BUTTON_BORDER_SIZE_X_MM[versionIndex];
                rect.Y = POP_AUDIO_FXONOFF_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
                rect.Width = POP_AUDIO_FXONOFF_BUTTON_WIDTH_MM[versionIndex];
                rect.Height = POP_AUDIO_FXONOFF_BUTTON_HEIGHT_MM[versionIndex];
                element.dimensionMM = rect;
                // A fresh Rect is created here because Rect is a struct. dimensionMM has already
                // received its own copy, and the inset touch area can then differ from it.
                rect = new Rect();
                rect.X = POP_AUDIO_FXONOFF_BUTTON_BORDER_SIZE_X_MM[versionIndex] + POP_AUDIO_FXONOFF_BUTTON_TOUCHAREA_SHRINK_OFFSET[versionIndex];
                rect.Y = POP_AUDIO_FXONOFF_BUTTON_BORDER_SIZE_Y_MM[versionIndex] + POP_AUDIO_FXONOFF_BUTTON_TOUCHAREA_SHRINK_OFFSET[versionIndex];
                rect.Width = POP_AUDIO_FXONOFF_BUTTON_WIDTH_MM[versionIndex]- POP_AUDIO_FXONOFF_BUTTON_TOUCHAREA_SHRINK_OFFSET[versionIndex]*2;
                rect.Height = POP_AUDIO_FXONOFF_BUTTON_HEIGHT_MM[versionIndex] - POP_AUDIO_FXONOFF_BUTTON_TOUCHAREA_SHRINK_OFFSET[versionIndex]*2;
                element.touchAreaMM = rect;
                element.radiusMM = 90;
                element.isColorizable = true;
                element.disabled = false;

                addElement(element);
            }

            // PLAY and REC BUTTON
            for (int i = 0; i < POP_AUDIO_PLAYREC_BUTTON_NBR[versionIndex]; i++)
            {
                // Element 6 is BTN_PLAY, sending note 1, and element 7 is BTN_REC, sending note 0.
                // The order must match getMidiStructure, where play precedes record.
                ElementPad element = new ElementPad(
                          new PadOptions()
                          {
                              function = { value = "Note" },
                              note = { value = 1 - i },
                              noteChannel = { value = channelIndex },
                              noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 127, valueMax = 127, enable = false },
                              cc = { value = controlIndex++ },
                              ccChannel = { value = channelIndex },
                              ccRange = { limitMin = 0, limitMax = 127, valueMin = 127, valueMax = 127 },
                              ccDirection = { value = "Natural" },
                              pc = { value = programIndex++ },
                              pcChannel = { value = channelIndex }
                          }
                      );
                element.name = getMidiStructure()[cpt - 1].name;
                element.elementId = cpt++;
                element.layerNbr = 3;
                element.z = 0;
                element.depth = 40;

                Rect rect = new Rect();
                // Play sits at X = 126.63 and record at 151.63, on the same Y.
                rect.X = POP_AUDIO_PLAYREC_BUTTON_BORDER_SIZE_X_MM[versionIndex] + i * POP_AUDIO_PLAYREC_BUTTON_PITCH_MM[versionIndex];
                rect.Y = POP_AUDIO_PLAYREC_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
                rect.Width = POP_AUDIO_PLAYREC_BUTTON_WIDTH_MM[versionIndex];
                rect.Height = POP_AUDIO_PLAYREC_BUTTON_HEIGHT_MM[versionIndex];
                element.dimensionMM = rect;
                element.touchAreaMM = rect;
                element.radiusMM = 90;
                element.isColorizable = true;
                element.disabled = false;

                addElement(element);
            }

            // AREAPIEPARTMIXER
            int cpt_AreaPiePartMixer = 20;

            // Five 72° sectors, each with a 72° opening, cover the full circle of the first ring.
            // Each shift is 72° past the previous.
            double[] angle_shifts = { 54, 126, 198, 270, 342 };
            // For each of the five petals, four (x, y) millimetre points form its outline. They
            // are read as pointValues[petal, point, 0 for x / 1 for y].
            double[,,] pointValues = {
                                            {
                                                {78.25, 50.53},
                                                {100.12, 80.62},
                                                {78.25, 87.4},
                                                {56.38, 80.62}
                                            },
                                            {
                                                {72.99, 46.71},
                                                {51.13, 76.8},
                                                {37.93, 58.1},
                                                {37.61, 35.21}
                                            },
                                            {
                                                {75, 40.53},
                                                {39.62, 29.03 },
                                                {53.33, 10.7 },
                                                {75, 3.33 }
                                            },
                                            {
                                                {81.5, 40.53 },
                                                {81.5, 3.33 },
                                                {103.71, 10.7 },
                                                {116.88, 29.03 }
                                            },
                                            {
                                                {83.51, 46.71 },
                                                {118.89, 35.21 },
                                                {118.57, 58.1 },
                                                {105.37, 76.8 }
                                            }
                                       };
            // Elements 8-12, named PETAL_1_1 to PETAL_1_5, on layer 1. Petal i sends axis 1 on CC
            // 102 + 2i and axis 2 on CC 103 + 2i. For example, petal i = 4 uses CCs 110 and 111
            // and Z control 24.
            for (int i=0;i<5;i++)
            {
                ElementAreaPiePartMixer element = new ElementAreaPiePartMixer(
                    new AreaPiePartMixerOptions()
                    {
                        function = { value = "Angle/Radius" },
                        zeroReturn = { value = 0 },

                        enableAxis1 = { value = 1 },
                        enableAxis2 = { value = 1 },
                        enableAxisZ = { value = 0 },

                        channelAxis1 = { value = channelIndex },
                        controlAxis1 = { value = 102 + 2*i },
                        rangeAxis1 = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },

                        channelAxis2 = { value = channelIndex },
                        controlAxis2 = { value = 102 + 2*i+1 },
                        rangeAxis2 = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },

                        channelAxisZ = { value = channelIndex },
                        controlAxisZ = { value = cpt_AreaPiePartMixer },
                        rangeAxisZ = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },

                        angleShift = (short)angle_shifts[i],
                        angleOpening = 72,
                        maxRho = 31
                    }
                );

                element.name = getMidiStructure()[cpt - 1].name;
                element.elementId = cpt++;
                element.layerNbr = 1;
                element.z = 0;
                element.depth = 40;
                // The petal's shape comes only from these four geometry points. dimensionMM and
                // touchAreaMM are set to an empty rectangle at the origin.
                element.geometryMM = new List<GeometryPoint>();
                for (int j = 0; j < 4; j++)
                {
                    element.geometryMM.Add(new GeometryPoint(new Point(pointValues[i, j, 0], pointValues[i, j, 1])));
                }
                Rect rect = new Rect();
                rect.Width = 0.0;
                rect.Height = 0.0;
                rect.X = 0.0;
                rect.Y = 0.0;
                element.dimensionMM = rect;
                element.touchAreaMM = rect;
                element.radiusMM = 0;
                // Petal type numbers 1-5 identify the first ring. The second ring continues at
                // 6-9.
                element.type_petal = (1 + i);

                element.isColorizable = true;
                element.invisible = false; // we want to see it on the editor
                
                // Advanced per petal so the next one, including the first petal of the second
                // ring, gets the next Z control.
                cpt_AreaPiePartMixer++;
                addElement(element);
            }

            // FXONOFF_PETALS
            double[] angle_shifts_2 = { 0, 90, 180, 270 };
            // Four 42.5 mm squares that meet at (215, 45). In order they occupy the quadrants that
            // match the 0°, 90°, 180° and 270° angle shifts.
            double[,,] pointValues_2 = {
                                            {
                                                {215, 45},
                                                {257.5, 45},
                                                {257.5, 87.5 },
                                                {215, 87.5 }
                                            },
                                            {
                                                {215, 45},
                                                {215, 87.5},
                                                {172.5, 87.5 },
                                                {172.5, 45 }
                                            },
                                            {
                                                {215, 45},
                                                {172.5, 45 },
                                                {172.5, 2.5 },
                                                {215, 2.5}
                                            },
                                            {
                                                {215, 45},
                                                {215, 2.5 },
                                                {257.5, 2.5 },
                                                {257.5, 45 }
                                            }
                                      };
            // Elements 13-16, named PETAL_2_1 to PETAL_2_4, on layer 2. These use CCs 112 + 2i and
            // 113 + 2i (112-119 in all) and Z controls 25-28, with a 90° opening each. Unlike the
            // first ring, zeroReturn is set to 1.
            for (int i = 0; i < 4; i++)
            {
                ElementAreaPiePartMixer element = new ElementAreaPiePartMixer(
                    new AreaPiePartMixerOptions()
                    {
                        function = { value = "Angle/Radius" },
                        zeroReturn = { value = 1 },

                        enableAxis1 = { value = 1 },
                        enableAxis2 = { value = 1 },
                        enableAxisZ = { value = 0 },

                        channelAxis1 = { value = channelIndex },
                        controlAxis1 = { value = 112 + 2*i },
                        rangeAxis1 = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },

                        channelAxis2 = { value = channelIndex },
                        controlAxis2 = { value = 112 + 2 * i + 1 },
                        rangeAxis2 = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },

                        channelAxisZ = { value = channelIndex },
                        controlAxisZ = { value = cpt_AreaPiePartMixer },
                        rangeAxisZ = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },

                        angleShift = (short)angle_shifts_2[i],
                        angleOpening = 90,
                        maxRho = 38
                    }
                );

                element.name = getMidiStructure()[cpt - 1].name;
                element.elementId = cpt++;
                element.layerNbr = 2;
                element.z = 0;
                element.depth = 40;
                // Continues the petal numbering after the five petals of the first ring, giving
                // 6-9.
                element.type_petal = (6 + i);
                element.geometryMM = new List<GeometryPoint>();
                for (int j = 0; j < 4; j++)
                {
                    element.geometryMM.Add(new GeometryPoint(new Point(pointValues_2[i, j, 0], pointValues_2[i, j, 1])));
                }
                Rect rect = new Rect();
                rect.X = 0.0;
                rect.Y = 0.0;
                rect.Width = 0.0;
                rect.Height = 0.0;
                element.dimensionMM = rect;
                element.touchAreaMM = rect;
                element.radiusMM = 0;

                element.isColorizable = true;
                element.disabled = false;

                cpt_AreaPiePartMixer++;
                addElement(element);
            }
        }

        /// <summary>
        /// An invalid module never ran this class's initModule, so the base view update is skipped
        /// for it.
        /// </summary>
        public override void updateModuleView()
        {
            if (invalid)
                return;
            base.updateModuleView();
        }

        public override void settingDidChange(Setting setting)
        {
            // The cast requires the setting's dictionary to hold a string under "Name". Otherwise
            // the cast throws after the base has already handled the change.
            base.settingDidChange(setting);
            string settingName = (string)setting.dictionary["Name"];
        }

        /// <summary>
        /// Prepares the elements, lets the base serialise them, then overwrites the leading
        /// InstrumentData header with this module's type, version, revision, color, options and tag
        /// position. A null result from the base is passed on unchanged.
        /// </summary>
        public override byte[] getMidiDescription()
        {
            foreach (Element element in elementList)
            {
                // IndexOf == 0 is a prefix test. Only the element whose name starts with
                // BTN_PRESET_RAND gets the fixed script, and the element is cast to ElementButton
                // on that basis.
                if (element.name.IndexOf("BTN_PRESET_RAND") == 0)
                {
                    ElementButton btn = (ElementButton)element;

                    btn.script = "l1.4?;";
                }
                // This matches all nine petals, PETAL_1_* and PETAL_2_*. The module's Low/High
                // choice becomes the maximum of each petal's Dynamic setting, so it is serialised
                // with every petal.
                if (element.name.IndexOf("PETAL") == 0)
                {
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_AREA_LOW);
                    }
                    else
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_AREA_HIGH);
                    }
                }
            }
            byte[] rawData = base.getMidiDescription();

            if (rawData == null)
                return null;

            // The header is read from offset 0 of the base output. The patched copy is written
            // back over the same leading bytes, and everything after the structure's size is left
            // untouched.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(rawData, 0, typeof(MidiObject.InstrumentData));
            instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_POP_AUDIO;
            instrumentData.instrumentHeader.midiHeader.version = POP_AUDIO_VERSION[versionIndex];
            instrumentData.revision = POP_AUDIO_REVISION;
            instrumentData.instrumentHeader.color = (byte)color;
            instrumentData.options = (byte)moduleOptions;
            instrumentData.tagPosition = (byte)tagPosition;


            // The managed structure is marshalled into unmanaged memory and copied byte for byte
            // into rawData. rawData must therefore be at least Marshal.SizeOf(InstrumentData)
            // long. The buffer is freed once the copy is done.
            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(instrumentData, intPtr, true);
            Marshal.Copy(intPtr, rawData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(intPtr);

            return rawData;
        }

        /// <summary>
        /// The base loads the data and returns 0 on failure, which is passed straight back. On
        /// success the module-level Dynamic choice is rebuilt from the loaded petals.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            int retValue = base.loadMidiData(midiData, offset);

            if (retValue == 0)
                return 0;

            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));
            foreach (Element element in elementList)
            {
                // Each PETAL element overwrites the module setting in turn. If the petals
                // disagree, the last one in elementList decides. Any maximum other than
                // DYNAMIC_AREA_LOW is read as High.
                if (element.name.IndexOf("PETAL") == 0)
                {
                    if (element.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_AREA_LOW)
                    {
                        settings.setValueOfSetting("Dynamic", "Low");
                    }
                    else
                    {
                        settings.setValueOfSetting("Dynamic", "High");
                    }
                }
            }
            return retValue;
        }


        /// <summary>
        /// Replaces the Color combobox entries with two choices. Each stored value is the color id
        /// of the matching name, turned into a string. The displayed labels are Water and Fire,
        /// paired by index with the two names.
        /// </summary>
        public override void setFullPrivileges(bool value)
        {
            string[] colors = { "Pantone353C", "PantoneWarmRedC" };
            string[] colorNames = { "Water", "Fire" };
            List<string> glistString = new List<string>();
            foreach (string color in colors)
            {
                string colorString = Utils.stringFromInteger(getColorIdWithName(color));
                glistString.Add(colorString);
            }
            settings.setValuesOfSetting("Color", glistString.ToArray(), colorNames);
        }

        public override String summary { get { return "Audio pad to control effects on voice tracks"; } }
        /// <summary>
        /// The module reports 3 as its slot count.
        /// </summary>
        public override int slotNbr { get { return 3; } }
        public override int tagPosition
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// The same name as the first Color choice, so a new module starts on the Water entry.
        /// </summary>
        public override int defaultColor { get { return getColorIdWithName("Pantone353C"); } }

        /// <summary>
        /// Ordered name list that initModule indexes by cpt - 1. It holds seven buttons sized 2
        /// followed by nine petals sized 16, 16 entries in all. Element ids 1-16 map to these
        /// positions.
        /// </summary>
        protected override MidiStructureComponent[] getMidiStructure()
        {
            List<MidiStructureComponent> myComponents = new List<MidiStructureComponent>();
            myComponents.Add(new MidiStructureComponent(2, "BTN_PRESET_1"));  //1
            myComponents.Add(new MidiStructureComponent(2, "BTN_PRESET_2"));  //2
            myComponents.Add(new MidiStructureComponent(2, "BTN_PRESET_3"));  //3
            myComponents.Add(new MidiStructureComponent(2, "BTN_PRESET_RAND"));  //4
            myComponents.Add(new MidiStructureComponent(2, "BTN_EFFECT_ONOFF"));  //5
            myComponents.Add(new MidiStructureComponent(2, "BTN_PLAY"));  //6
            myComponents.Add(new MidiStructureComponent(2, "BTN_REC"));  //7

            // Produces PETAL_1_1 to PETAL_1_5, matching the five-petal loop in initModule.
            for (int i = 0; i < 5; i++)
            {
                string namePetal1 = "PETAL_1_" + (i + 1);
                myComponents.Add(new MidiStructureComponent(16, namePetal1));
            }
            // Produces PETAL_2_1 to PETAL_2_4. The PETAL prefix is what getMidiDescription and
            // loadMidiData test for.
            for (int i = 0; i < 4; i++)
            {
                string namePetal2 = "PETAL_2_" + (i+1);
                myComponents.Add(new MidiStructureComponent(16, namePetal2));
            }
            
            return myComponents.ToArray();
        }
	}
}
