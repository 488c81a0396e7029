/*
 * Defines marshalable classes and structs that mirror the binary records of an instrument and its
 * elements, and reads them out of a byte buffer. structureAt pins the buffer and marshals the
 * bytes at a given offset into any of the nested layout types. It returns an object that the
 * caller casts. Each element wrapper class pairs a common header (MidiElementData or
 * MidiElementPolygonData6) with an element-specific payload struct, so one read yields both parts.
 * Where an element has V1 and V2 payloads, the version constants and arrays record which versions
 * exist. The enums hold the bit and code values for the option bytes, and LimitConstants holds
 * value ranges.
 */
using System;
using System.Runtime.InteropServices;

namespace editor {
    public class MidiObject {
        /// <summary>
        /// Typed as object, so it can hold whatever structureAt returns without a cast on
        /// assignment, whether one of the wrapper classes below or a boxed struct. A reader must
        /// cast it back to the concrete type.
        /// </summary>
        public object midiElement;
        public int size;

        /// <summary>
        /// Reads a structure of the given type at offset in data, with the array pinned so the
        /// garbage collector cannot move it during the read.
        /// </summary>
        public static object structureAt(byte[] data, int offset, Type type)
        {
            // Pinning fixes the array's address for the whole read. AddrOfPinnedObject points at
            // element 0, so offset counts bytes from the start of data. PtrToStructure reads
            // through a raw pointer, so the caller must ensure that offset plus
            // Marshal.SizeOf(type) bytes lie inside data.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                // For the wrapper classes, PtrToStructure creates and fills a new instance; for a
                // struct type it returns a boxed copy. Example: reading PadData at offset 10
                // consumes bytes 10 to 29, which are the 16-byte MidiElementData followed by the
                // 4-byte _PadData.
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, type);
            }
            finally
            {
                // Runs even when the marshaller throws, so the pin is released on every path; a
                // handle left pinned would keep the array from being moved or collected.
                handle.Free();
            }
        }

        // Script
        public const int SCRIPT_VERSION = 1;

        // Element commons
        public const int PAD_VERSION = 1;
        /// <summary>
        /// Current payload version for each element type. Every type whose constant is 2 has both a
        /// V1 and a V2 payload struct below, and the types at 1 have a single payload layout.
        /// </summary>
        public const int ELEMENT_STRIP_CURRENT_VERSION = 2;
        public const int ELEMENT_ROUND_CURRENT_VERSION = 2;
        public const int BUTTON_VERSION = 1;
        public const int BUTTONPOLY_VERSION = 1;
        public const int ELEMENT_KEY_CURRENT_VERSION = 2;
        public const int STRING_VERSION = 1;
        public const int ELEMENT_AREA_CURRENT_VERSION = 2;
        public const int ELEMENT_AREA_CIRCULAR_MIXER_CURRENT_VERSION = 2;
        public const int ELEMENT_AREA_PIE_PART_MIXER_CURRENT_VERSION = 2;
        public const int ELEMENT_CONTROL_CURRENT_VERSION = 2;
        public const int ELEMENT_GLIDE_CURRENT_VERSION = 1;

        // Versions
        public int[] ELEMENT_STRIP_VERSION = new int[] { 1, ELEMENT_STRIP_CURRENT_VERSION };
        /// <summary>
        /// These arrays list the accepted versions, oldest first with the current one last. They
        /// are instance fields, not const or static, so each MidiObject allocates its own copies
        /// and they can only be reached through an instance.
        /// </summary>
        public int[] ELEMENT_ROUND_VERSIONS = new int[] { 1, ELEMENT_ROUND_CURRENT_VERSION };
        public int[] ELEMENT_KEY_VERSIONS = new int[] { 1, ELEMENT_KEY_CURRENT_VERSION };
        public int[] ELEMENT_AREA_VERSION = new int[] { 1, ELEMENT_AREA_CURRENT_VERSION };
        public int[] ELEMENT_AREA_CIRCULAR_MIXER_VERSION = new int[] { 1, ELEMENT_AREA_CIRCULAR_MIXER_CURRENT_VERSION };
        public int[] ELEMENT_AREA_PIE_PART_MIXER_VERSION = new int[] { 1, ELEMENT_AREA_PIE_PART_MIXER_CURRENT_VERSION };
        public int[] ELEMENT_CONTROL_VERSION = new int[] { 1, ELEMENT_CONTROL_CURRENT_VERSION };
        /// <summary>
        /// Glide has a single layout, so its list holds only version 1 and does not repeat the
        /// current version, which is also 1.
        /// </summary>
        public int[] ELEMENT_GLIDE_VERSION = new int[] { 1 };

        // Structures

        [StructLayout(LayoutKind.Sequential)]
        public class ScriptData {
            /// <summary>
            /// A two-byte MidiHeader followed by a 16-bit command size. Sequential layout puts
            /// commandSize at offset 2, which gives a 4-byte record.
            /// </summary>
            public MidiHeader midiHeader;
            public UInt16 commandSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class PadData {
            /// <summary>
            /// Each wrapper class from here on marshals as its header immediately followed by its
            /// payload struct, both laid out inline. A single structureAt call therefore decodes
            /// the whole fixed part of an element. With the 16-byte MidiElementData and the 4-byte
            /// _PadData, this record spans 20 bytes.
            /// </summary>
            public MidiElementData midiElementData;
            public _PadData padData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class PadDataPoly6 {
            /// <summary>
            /// The same pad payload follows the 36-byte six-vertex polygon header instead of the
            /// rectangle header. The payload starts at offset 36 and the record is 40 bytes.
            /// </summary>
            public MidiElementPolygonData6 midiElementPolygonData6;
            public _PadData padData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class StripDataV1 {
            public MidiElementData midiElementData;
            /// <summary>
            /// The payload starts at offset 16. _StripDataV1 is 8 bytes, so this record is 24
            /// bytes, and the V2 variant below grows to 28 bytes.
            /// </summary>
            public _StripDataV1 stripData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class StripDataV2 {
            public MidiElementData midiElementData;
            public _StripDataV2 stripData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class RoundDataV1 {
            public MidiElementData midiElementData;
            /// <summary>
            /// The V1 round payload is 8 bytes and the V2 payload is 12, so the two round records
            /// are 24 and 28 bytes. The byte meanings differ from record offset 18 on (nbLoop in
            /// V1, demultiplier in V2), so the header's version must pick the class before the
            /// read.
            /// </summary>
            public _RoundDataV1 roundData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class RoundDataV2 {
            public MidiElementData midiElementData;
            public _RoundDataV2 roundData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class ButtonData {
            public MidiElementData midiElementData;
            /// <summary>
            /// The 4-byte button payload makes a 20-byte record. ButtonPolyData below carries a
            /// payload of the same shape after the polygon header, 40 bytes in all.
            /// </summary>
            public _ButtonData buttonData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class ButtonPolyData {
            public MidiElementPolygonData6 midiElementPolygonData6;
            public _ButtonPolyData buttonPolyData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class KeyDataV1 {
            public MidiElementData midiElementData;
            /// <summary>
            /// Both key payloads are 12 bytes, so KeyDataV1 and KeyDataV2 are both 28 bytes. They
            /// differ only in the last byte, which is reserved in V1 and yControlFine in V2.
            /// </summary>
            public _KeyDataV1 keyData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class KeyDataV2 {
            public MidiElementData midiElementData;
            public _KeyDataV2 keyData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class StringData {
            public MidiElementData midiElementData;
            /// <summary>
            /// The 8-byte string payload gives a 24-byte record.
            /// </summary>
            public _StringData stringData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class AreaDataV1 {
            public MidiElementData midiElementData;
            /// <summary>
            /// The V1 area payload is 16 bytes (a 32-byte record) and the V2 payload is 32 bytes (a
            /// 48-byte record). V1 groups its fields axis by axis, while V2 groups them kind by
            /// kind.
            /// </summary>
            public _AreaDataV1 areaData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class AreaDataV2 {
            public MidiElementData midiElementData;
            public _AreaDataV2 areaData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class AreaCircularMixerDataV1 {
            public MidiElementData midiElementData;
            /// <summary>
            /// Both circular mixer payloads are 34 bytes including alignment padding, so both
            /// records are 50 bytes.
            /// </summary>
            public _AreaCircularMixerDataV1 areaData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class AreaCircularMixerDataV2 {
            public MidiElementData midiElementData;
            public _AreaCircularMixerDataV2 areaData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class AreaPiePartMixerDataV1 {
            public MidiElementPolygonData6 midiElementPolygonData6;
            /// <summary>
            /// The six-vertex polygon header (36 bytes) is followed by the 20-byte pie payload, 56
            /// bytes in all, and V2 has the same size.
            /// </summary>
            public _AreaPiePartMixerDataV1 areaData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class AreaPiePartMixerDataV2 {
            public MidiElementPolygonData6 midiElementPolygonData6;
            public _AreaPiePartMixerDataV2 areaPiePartData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class ControlDataV1 {
            public MidiElementData midiElementData;
            /// <summary>
            /// Control payloads are 4 bytes in V1 and 12 in V2, which gives 20- and 28-byte
            /// records. The fourth byte is named mode in V1 and controlOptions in V2 but sits at
            /// the same offset.
            /// </summary>
            public _ControlDataV1 controlData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class ControlDataV2 {
            public MidiElementData midiElementData;
            public _ControlDataV2 controlData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class GlideDataV1 {
            public MidiElementData midiElementData;
            /// <summary>
            /// The 4-byte glide payload gives a 20-byte record.
            /// </summary>
            public _GlideDataV1 glideData;
        }

        // Structure de données fichier MBD
        public struct InstrumentData {
            /// <summary>
            /// Marshals like the wrappers: the 4-byte InstrumentHeader, then six single bytes from
            /// checksum to options, then size at offset 10, for 12 bytes in total. midiElementNbr
            /// is a byte, so it cannot count past 255, and size as a UInt16 holds at most 65535.
            /// </summary>
            public InstrumentHeader instrumentHeader;
            public byte checksum;       // v1
            public byte revision;       // v1
            public byte tagPosition;    // v1
            /// <summary>
            /// A ByValArray with SizeConst 1 marshals as one inline byte. PtrToStructure allocates
            /// an array of exactly SizeConst elements, and an array written back should have that
            /// same length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved;
            public byte midiElementNbr;
            public byte options;        // v1
            public UInt16 size;         // v2: size of object in bytes (not including Header)
        }

        public struct InstrumentHeader {
            public MidiHeader midiHeader;
            public byte color;
            public byte security;
        }

        /// <summary>
        /// The 16-byte common header of rectangular elements. id and layerNbr fill offsets 2 and 3,
        /// so x lands aligned at 4; width, y and height follow at 6, 8 and 10, z and depth at 12
        /// and 13, and options at 14. The UInt16 coordinates range from 0 to 65535.
        /// </summary>
        public struct MidiElementData {
            public MidiHeader midiHeader;
            public byte id;
            public byte layerNbr;
            public UInt16 x;
            public UInt16 width;
            public UInt16 y;
            public UInt16 height;
            public byte z;
            public byte depth;
            public UInt16 options;
        }

        /// <summary>
        /// The eight-byte polygon prefix. header, magic, vertexNbr, id and layerNbr occupy offsets
        /// 0 to 5, and options sits at 6. vertexNbr is a single byte, while the embedding structs
        /// give the vertex arrays a fixed capacity.
        /// </summary>
        public struct MidiElementPolygonData {
            public MidiHeader midiHeader;
            public byte magic;
            public byte vertexNbr;
            public byte id;             // v1
            public byte layerNbr;       // v1
            public UInt16 options;      // v1
        }

        public struct MidiElementPolygonData3 {
            public MidiElementPolygonData polygonData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt16[] vertexX;    // v1
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt16[] vertexY;    // v1
            public byte z;              // v1
            public byte depth;          // v1
        }

        /// <summary>
        /// Eight-vertex form: 8 prefix bytes, 16 bytes each for vertexX and vertexY, z and depth at
        /// 40 and 41, then two reserved bytes, 44 bytes in all.
        /// </summary>
        public struct MidiElementPolygonData4 {
            public MidiElementPolygonData polygonData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt16[] vertexX;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt16[] vertexY;
            public byte z;              // v1
            public byte depth;          // v1

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserved;
        }

        /// <summary>
        /// The six-vertex form embedded by the polygon wrapper classes. The prefix and coordinates
        /// take 8 + 12 + 12 bytes, z sits at 32, depth at 33 and reserved at 34 and 35, so the
        /// struct is 36 bytes. Both vertex arrays are always read with six entries, whatever
        /// vertexNbr says.
        /// </summary>
        public struct MidiElementPolygonData6 {
            public MidiElementPolygonData polygonData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt16[] vertexX;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt16[] vertexY;
            public byte z;              // v1
            public byte depth;          // v1
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserved;
        }

        /// <summary>
        /// Two bytes that begin every header struct in this file. Nothing comes before it, so type
        /// is the first byte at the read offset and version the second.
        /// </summary>
        public struct MidiHeader {
            public byte type;
            public byte version;
        }

        /// <summary>
        /// Fifteen byte fields come before the first short. Sequential layout with default packing
        /// therefore inserts one padding byte at offset 15, puts minXp at 16 and the eight shorts
        /// at 16 to 31, places reserved at 32, and pads the struct to 34 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _AreaCircularMixerDataV1 {
            // v1
            public byte controlXp;
            public byte controlXm;
            public byte controlYp;
            public byte controlYm;
            public byte channelXp;
            public byte channelXm;
            public byte channelYp;
            public byte channelYm;
            public byte areaCircularMixerOptionsXp;
            public byte areaCircularMixerOptionsXm;
            public byte areaCircularMixerOptionsYp;
            public byte areaCircularMixerOptionsYm;
            public byte originX;
            public byte originY;
            public byte length;

            public short minXp;
            public short minXm;
            public short minYp;
            public short minYm;
            public short maxXp;
            public short maxXm;
            public short maxYp;
            public short maxYm;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved; // v1
        }

        /// <summary>
        /// Field for field the same as the V1 struct, so both versions decode the same 34 bytes the
        /// same way.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _AreaCircularMixerDataV2 {
            // v1
            public byte controlXp;
            public byte controlXm;
            public byte controlYp;
            public byte controlYm;
            public byte channelXp;
            public byte channelXm;
            public byte channelYp;
            public byte channelYm;
            public byte areaCircularMixerOptionsXp;
            public byte areaCircularMixerOptionsXm;
            public byte areaCircularMixerOptionsYp;
            public byte areaCircularMixerOptionsYm;
            public byte originX;
            public byte originY;
            public byte length;

            public short minXp;
            public short minXm;
            public short minYp;
            public short minYm;
            public short maxXp;
            public short maxXm;
            public short maxYp;
            public short maxYm;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved; // v1
        }

        /// <summary>
        /// All fields are bytes, so there is no padding. Three groups of five fields (control,
        /// channel, options, min, max), one per axis, fill offsets 0 to 14, and the reserved byte
        /// brings the size to 16. Limits here range from 0 to 255.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _AreaDataV1 {
            // v1
            public byte controlX;
            public byte channelX;
            public byte areaOptionsX;
            public byte minX;
            public byte maxX;
            public byte controlY;
            public byte channelY;
            public byte areaOptionsY;
            public byte minY;
            public byte maxY;
            public byte controlZ;
            public byte channelZ;
            public byte areaOptionsZ;
            public byte minZ;
            public byte maxZ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved; // v1
        }

        /// <summary>
        /// Eighteen byte fields, grouped by kind across X, Y and Z, fill offsets 0 to 17. Six Int16
        /// limits follow from 18 to 29, and two reserved bytes bring the size to 32. The Int16
        /// limits allow a range such as 0 to PITCHBEND_VALUE_MAX (8192), which a byte cannot hold.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _AreaDataV2 {
            // v1
            public byte controlX;
            public byte controlY;
            public byte controlZ;
            public byte channelX;
            public byte channelY;
            public byte channelZ;
            public byte areaOptionsX;
            public byte areaOptionsY;
            public byte areaOptionsZ;
            public byte demultiplierX;
            public byte demultiplierY;
            public byte demultiplierZ;
            public byte controlFineX;
            public byte controlFineY;
            public byte controlFineZ;
            public byte originX;
            public byte originY;
            public byte originZ;

            public short minX;
            public short minY;
            public short minZ;
            public short maxX;
            public short maxY;
            public short maxZ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserved; // v1
        }

        /// <summary>
        /// Twelve byte fields come first, then angleShift, angleOpening and maxRho as Int16 at 12,
        /// 14 and 16. Options sits at 18 and a reserved byte at 19, for 20 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _AreaPiePartMixerDataV1 {
            // v1
            public byte controlAxis1;
            public byte controlAxis2;
            public byte controlAxisZ;
            public byte channelAxis1;
            public byte channelAxis2;
            public byte channelAxisZ;
            public byte valueMinAxis1;
            public byte valueMaxAxis1;
            public byte valueMinAxis2;
            public byte valueMaxAxis2;
            public byte valueMinAxisZ;
            public byte valueMaxAxisZ;
            public short angleShift;
            public short angleOpening;
            public short maxRho;
            public byte Options;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved; // v1
        }

        /// <summary>
        /// Same fields and offsets as the V1 pie struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _AreaPiePartMixerDataV2 {
            // v1
            public byte controlAxis1;
            public byte controlAxis2;
            public byte controlAxisZ;
            public byte channelAxis1;
            public byte channelAxis2;
            public byte channelAxisZ;
            public byte valueMinAxis1;
            public byte valueMaxAxis1;
            public byte valueMinAxis2;
            public byte valueMaxAxis2;
            public byte valueMinAxisZ;
            public byte valueMaxAxisZ;
            public short angleShift;
            public short angleOpening;
            public short maxRho;
            public byte Options;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved; // v1
        }

        /// <summary>
        /// commandSize at offset 0 and two reserved bytes, 4 bytes; _ButtonPolyData below has the
        /// identical shape.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _ButtonData {
            public UInt16 commandSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct _ButtonPolyData {
            public UInt16 commandSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct _ControlDataV1 {
            // V1
            public byte channel;
            public byte control_pitchbendMSB;
            public byte value_pitchbendLSB;
            public byte mode; // CONTROL_OPTIONS_x
        }

        /// <summary>
        /// The first four bytes sit where they do in V1. controlFine follows at 4, and three
        /// reserved bytes at 5 to 7 bring min and max onto offsets 8 and 10, 12 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _ControlDataV2 {
            // V1
            public byte channel;
            public byte control_pitchbendMSB;
            public byte value_pitchbendLSB;
            public byte controlOptions; // CONTROL_OPTIONS_x
            public byte controlFine;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] reserved; // v1
            public Int16 min;  // v2
            public Int16 max;  // v2
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct _GlideDataV1 {
            public byte pitchRange;
            public byte pitchNbr;
            public byte size;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved;
        }

        /// <summary>
        /// Embeds the 4-byte pad payload first, so a key payload begins with the same note, channel
        /// and velocity bytes as a pad. The three Int16 y values follow at 4, 6 and 8, yControl
        /// sits at 10 and reserved at 11.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _KeyDataV1 {
            public _PadData padData;
            public Int16 yControlMin;      // v1
            public Int16 yControlMax;      // v1
            public Int16 yControlOrigin;   // v1
            public byte yControl;          // v1
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved;        // v1
        }

        /// <summary>
        /// Same offsets as V1, with yControlFine in place of the reserved byte at 11, so the size
        /// stays at 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _KeyDataV2 {
            public _PadData padData;
            public Int16 yControlMin;      // v1
            public Int16 yControlMax;      // v1
            public Int16 yControlOrigin;   // v1
            public byte yControl;          // v1
            public byte yControlFine;      // v2
        }

        /// <summary>
        /// Four bytes with no padding. As bytes they can hold 0 to 255, beyond the 0 to 127 range
        /// given by CC_VALUE_MAX.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _PadData {
            // V1
            public byte note;
            public byte channel;
            public byte velocityMin;
            public byte velocityMax;
        }

        /// <summary>
        /// Five control bytes plus one reserved byte put length at offset 6, 8 bytes in all; min
        /// and max are single bytes in this version.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _RoundDataV1 {
            // V1
            public byte control;
            public byte channel;
            public byte nbLoop;
            public byte min;
            public byte max;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved;
            public ushort length;   // v2: size of command in byte
        }

        /// <summary>
        /// Only four byte fields come first, so min, max and length sit at 4, 6 and 8. roundOptions
        /// at 10 and one reserved byte bring the size to 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _RoundDataV2 {
            // V1
            public byte control;
            public byte channel;
            public byte demultiplier;
            public byte controlFine;
            public Int16 min;
            public Int16 max;
            public ushort length;
            // v2
            public byte roundOptions;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved;
        }

        /// <summary>
        /// Six byte fields, then the ushort stringSize at offset 6, 8 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _StringData {
            // v1
            public byte note;
            public byte channel;
            public byte fretNbr;
            public byte stringOptions;  // STRING_OPTIONS_x
            public byte velocityMin;
            public byte velocityMax;
            public ushort stringSize;
        }

        /// <summary>
        /// control, channel, stripOptions and a reserved byte fill offsets 0 to 3, so min and max
        /// land aligned at 4 and 6, 8 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _StripDataV1 {
            // V1
            public byte control;
            public byte channel;
            public byte stripOptions; //v1
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] reserved;
            public Int16 min;  // v1
            public Int16 max;  // v1
        }

        /// <summary>
        /// demultiplier takes the place of V1's reserved byte, so min and max keep offsets 4 and 6
        /// in both versions. controlFine at 8 and three reserved bytes pad the struct to 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _StripDataV2 {
            // V1
            public byte control;
            public byte channel;
            public byte stripOptions;   // v1
            public byte demultiplier;   // v2
            public Int16 min;           // v1
            public Int16 max;           // v1
            public byte controlFine;      // v2
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] reserved;
        }

        // Element Comon Options
        public enum AREA_CIRCULAR_MIXER_OPTIONS {
            /// <summary>
            /// Bit values that combine with bitwise OR into one options byte. The enum has no Flags
            /// attribute, so ToString on a combination prints a number rather than names.
            /// </summary>
            AREA_CIRCULAR_MIXER_MODE_DISABLED = 0x01,         // Area disabled
            AREA_CIRCULAR_MIXER_MODE_CONTROL_CHANGE = 0x02,   // Area in control change mode
            AREA_CIRCULAR_MIXER_MODE_PITCHBEND = 0x04,        // Area in pitch bend mode
            AREA_CIRCULAR_MIXER_MODE_NOTE = 0x08,             // Area in note mode
            AREA_CIRCULAR_MIXER_RELATIVE_AXIS = 0x10          // Area in relative mode                
        }

        public enum AREA_OPTIONS {
            /// <summary>
            /// Uses the same bit values as the circular mixer options above.
            /// </summary>
            AREA_MODE_DISABLED = 0x01,         // Area disabled
            AREA_MODE_CONTROL_CHANGE = 0x02,   // Area in control change mode
            AREA_MODE_PITCHBEND = 0x04,        // Area in pitch bend mode
            AREA_MODE_NOTE = 0x08,             // Area in note mode
            AREA_RELATIVE_AXIS = 0x10,         // Area in relative mode                
        }

        public enum AREA_PIE_PART_MIXER_OPTIONS {
            /// <summary>
            /// The low three bits hold the mode and the higher bits are independent switches.
            /// Example: 0x61 &amp; MASK gives 0x01 (FADER), and 0x20 and 0x40 mark AXIS2 and AXIS1
            /// as enabled. RHO_THETA is 0, so it can only be detected after masking, not by testing
            /// a bit.
            /// </summary>
            AREA_PIE_PART_MIXER_MODE_RHO_THETA = 0x00,
            AREA_PIE_PART_MIXER_MODE_FADER = 0x01,
            AREA_PIE_PART_MIXER_MODE_MIXER = 0x02,
            AREA_PIE_PART_MIXER_MODE_MASK = 0x07,
            AREA_PIE_PART_MIXER_MODE_ENABLE_AXISZ = 0x10,
            AREA_PIE_PART_MIXER_MODE_ENABLE_AXIS2 = 0x20,
            AREA_PIE_PART_MIXER_MODE_ENABLE_AXIS1 = 0x40,
            AREA_PIE_PART_MIXER_MODE_ZERO_RETURN = 0x80
        }

        public enum CONTROL_OPTIONS {
            /// <summary>
            /// Only the low four bits are used, so any combination fits the single option byte of
            /// either control payload.
            /// </summary>
            CONTROL_OPTION_CONTROL_CHANGE = 0x01,         // Control Change mode
            CONTROL_OPTION_PITCHBEND = 0x02,              // Pitch bend mode
            CONTROL_OPTION_FIXED_VALUE = 0x04,            // The control value is not cumulative and is set according to the min max limits range, it is a trigger
            CONTROL_OPTION_PROGRAM_CHANGE = 0x08          // Program change mode
        }

        public enum ELEMENT_OPTIONS {
            /// <summary>
            /// OPTION_RETRIG_CURSOR and OPTION_MASTER_ELEMENT exceed 0xFF, so these values need a
            /// 16-bit field such as MidiElementData.options; a cast to byte would drop them. Bits
            /// 0x002 and 0x010 are unassigned.
            /// </summary>
            OPTION_LOCK_CURSOR = 0x001,
            OPTION_TAKE_CURSOR_AT_RIGHT = 0x004,
            OPTION_RELATIVE = 0x008,
            OPTION_AXIS_Y = 0x020,
            OPTION_STICKS = 0x40,
            OPTION_CAPTURE_CURSOR = 0x80,       // The value restart from the origin of the element
            OPTION_RETRIG_CURSOR = 0x100,       // Only on button
            OPTION_MASTER_ELEMENT = 0x200
        }

        // Element Specific Options
        public enum INSTRUMENT_OPTIONS {
            /// <summary>
            /// Every value fits a single byte such as InstrumentData.options, and each is a
            /// distinct bit.
            /// </summary>
            OPTION_MPE = 0x01,                  // Notes are turned off when the element is no longer selected
            OPTION_ROTATE_90 = 0x02,            // Display rotation 90
            OPTION_ROTATE_180 = 0x04,           // Display rotation 180
            OPTION_ROTATE_270 = 0x08,           // Display rotation 270
            OPTION_MPE_BEGIN = 0x10,            // Set manually the MPE break
            OPTION_MPE_END = 0x20,              // Set manually the MPE break
            OPTION_TAG_AT_RIGHT = 0x40          // The instrument tag is at right of the preset selector
        }

        public enum ROUND_OPTIONS {
            ROUND_OPTION_CONTROL_CHANGE = 0x01, // Control Change mode
            ROUND_OPTION_PITCHBEND = 0x02       // Pitch bend mode
        }

        public enum SCRIPT_PARAMETERS {
            /// <summary>
            /// These are single codes, not bit flags. 0x01 to 0x0D run consecutively and the list
            /// resumes at 0x14, so 0x0E to 0x13 are unassigned and a plain range check would accept
            /// them.
            /// </summary>
            SCRIPT_PARAMETER_CHANNEL = 0x01,    // Channel byte
            SCRIPT_PARAMETER_VALUE_X = 0x02,    // Value byte published by key X
            SCRIPT_PARAMETER_VALUE_Y = 0x03,    // Value byte published by key Y
            SCRIPT_PARAMETER_VALUE_Z = 0x04,    // Z pressure value byte
            SCRIPT_PARAMETER_LIMIT_X = 0x05,    // value byte of the absolute X output limit of the controller
            SCRIPT_PARAMETER_LIMIT_Y = 0x06,    // value byte of the absolute Y output limit of the controller
            SCRIPT_PARAMETER_LIMIT_Z = 0x07,    // value byte of the Z pressure output limit of the controller
            SCRIPT_PARAMETER_LIMIT_MIN_X = 0x08,// value byte of the absolute X output bottom limit of the controller
            SCRIPT_PARAMETER_LIMIT_MIN_Y = 0x09,// value byte of the absolute Y output bottom limit of the controller
            SCRIPT_PARAMETER_LIMIT_MIN_Z = 0x0A,// value byte of the Z pressure output bottom limit of the controller
            SCRIPT_PARAMETER_START_X = 0x0B,    // value byte of the start X of the controller
            SCRIPT_PARAMETER_START_Y = 0x0C,    // value byte of the start Y of the controller
            SCRIPT_PARAMETER_START_Z = 0x0D,    // value byte of the start Z of the controller
            SCRIPT_PARAMETER_OPTIONS = 0x14,    // Byte conTaining the activated features
            SCRIPT_PARAMETER_SUSTAIN = 0x15,    // Value 0 if sustain off, Value 127 if activated
            SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH = 0x16, // Value of polyphonic pressure (key : note)
            SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH = 0x17, // Value of channel pressure
            SCRIPT_PARAMETER_FRETLESS = 0x18    // Value 0 fretless off, Value 127 if activated
        }

        public enum STRING_OPTIONS {
            STRING_OPTION_FRETLESS = 0x01
        }

        public enum STRIP_OPTIONS {
            /// <summary>
            /// The three mode bits combine with the HORIZONTAL orientation bit. For example, 0x08 |
            /// 0x02 = 0x0A gives a horizontal pitch-bend strip.
            /// </summary>
            STRIP_OPTION_CONTROL_CHANGE = 0x01, // Control Change mode
            STRIP_OPTION_PITCHBEND = 0x02,      // Pitch bend mode
            STRIP_OPTION_NOTE = 0x04,           // Note mode
            STRIP_OPTION_HORIZONTAL = 0x08      // Horizontal strip
        }

        /// <summary>
        /// Limits the modules write into option ranges; siblings write the same numbers as
        /// literals.
        /// </summary>
        public enum LimitConstants {
            /// <summary>
            /// 127 is the largest 7-bit MIDI data value, and 8192 is 2^13, half of the 16384-step
            /// 14-bit pitch-bend range. Members need an explicit int cast before arithmetic or
            /// assignment. 8192 fits the Int16 min and max fields but not a byte field.
            /// </summary>
            CC_VALUE_LIMIT_MIN = 0,
            CC_VALUE_MAX = 127,
            PITCHBEND_VALUE_MAX = 8192
        }
    }
}
