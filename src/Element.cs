/*
 * Models one editor element: its millimetre geometry, flags, a Settings collection and the module
 * it sits on. The element is its own settings delegate, so a setting change reaches
 * settingDidChange and is passed on to the module. getDescription saves the revision and settings
 * as an XmlEntry, and loadFromXmlDescription reads them back, refusing newer revisions and calling
 * settingsDidLoad once a settings list is applied. Changing rotation turns dimensionMM and
 * touchAreaMM inside the module's size, and getMidiElementData builds the shared MIDI header from
 * the touch area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;

namespace editor
{
	/// <summary>
	/// Setting any of the four properties, including through the four-argument constructor,
	/// switches enable on; the parameterless constructor writes the backing fields directly, so
	/// enable stays false.
	/// </summary>
	public class ElementRangeOption
	{
		public bool enable = false;

		int _valueMin;
		int _valueMax;
		int _limitMin;
		int _limitMax;

		public int valueMin { set { _valueMin = value; enable = true; } get { return _valueMin; } }
		public int valueMax { set { _valueMax = value; enable = true; } get { return _valueMax; } }
		public int limitMin { set { _limitMin = value; enable = true; } get { return _limitMin; } }
		public int limitMax { set { _limitMax = value; enable = true; } get { return _limitMax; } }

		public ElementRangeOption(int limitMin, int limitMax, int valueMin, int valueMax)
		{
			this.limitMin = limitMin;
			this.limitMax = limitMax;
			this.valueMin = valueMin;
			this.valueMax = valueMax;
		}

		public ElementRangeOption()
		{
			_limitMin = 0;
			_limitMax = 0;
			_valueMin = 0;
			_valueMax = 0;
			enable = false;
		}
	}

    public class Element : SettingsDelegate
    {
        /// <summary>
        /// Numbering starts at 1; getMidiElementData stores the chosen value as the header's type
        /// byte.
        /// </summary>
        public enum ELEMENTS
        {
            INSTRUMENT = 1,
            ELEMENT_PAD,      //2
            ELEMENT_STRIP,    //3
            ELEMENT_BUTTON,   //4
            ELEMENT_KEY,      //5
            ELEMENT_STRING,   //6
            ELEMENT_AREA,     //7
            ELEMENT_ROUND,    //8
            ELEMENT_SCRIPT,   //9
            ELEMENT_CONTROL,  //10
            ELEMENT_MULTIPOINT, //11
            ELEMENT_ACTUATOR, //12
            ELEMENT_PAD_POLY6, //13
            ELEMENT_GLIDE, //14
            ELEMENT_AREA_CIRCULAR_MIXER, //15
            ELEMENT_AREA_PIE_PART_MIXER, //16
        }

		// Choices of the elements' combo boxes: MIDI values 0-127, channels 1-16, demultipliers 0-8
		// (0 where a module leaves the option unset).
		protected static readonly string[] MIDI_VALUES = Enumerable.Range(0, 128).Select(i => i.ToString()).ToArray();
		protected static readonly string[] MIDI_CHANNELS = Enumerable.Range(1, 16).Select(i => i.ToString()).ToArray();
		protected static readonly string[] DEMULTIPLIERS = Enumerable.Range(0, 9).Select(i => i.ToString()).ToArray();

		/// <summary>
		/// Highest saved revision this element accepts: loadFromXmlDescription rejects a
		/// description whose Revision is larger, and getDescription writes this value.
		/// </summary>
		public int revision = 0;
		public int midiOptions = 0;


		/// <summary>
		/// While this is null, setting changes are not forwarded and rotation leaves rectangles
		/// unrotated.
		/// </summary>
		public Module module = null;

		public System.Windows.Rect dimensionMM;
		public System.Windows.Rect touchAreaMM;
        public List<GeometryPoint> geometryMM;
        public byte z = 0;
        /// <summary>
        /// Default depth for the MIDI header; a Dynamic setting whose maxValue is not 10000
        /// overrides it there.
        /// </summary>
        public byte depth = 127;
		public double radiusMM = 0;

		public bool isColorizable = true;
		public bool invisible = false;
		public bool disabled = false;
		public bool noMidi = false;
		public bool noBackup = false;
		public int elementId = 0;
        public string name = "";
		public int layerNbr = 0;
		public double radius = 0;
		public int type_petal = 0;

		public Settings settings;

		Dictionary<string, object> dictionary;

		/// <summary>
		/// Current rotation in degrees; only the rotation setter changes it.
		/// </summary>
		int _rotation = 0;

		public virtual void settingDidChange(Setting setting)
		{
			if (module != null)
			{
				module.settingDidChange(setting);
			}
		}

		/// <summary>
		/// Empty hook; loadFromXmlDescription calls it on the settings delegate, which is this
		/// element by default, after each SettingsList is applied.
		/// </summary>
		public virtual void settingsDidLoad()
		{
		}

		/// <summary>
		/// Chooses the truncated width or one more, whichever makes the rounded start plus width
		/// land nearer the true end, pos + width. Example: pos 10.4 and width 20.7 give end 31.1
		/// and rounded start 10; 31 - 31.1 = -0.1 is not greater than 31.1 - 30 = 1.1, so 21 is
		/// returned and the span 10 to 31 ends closest to 31.1.
		/// </summary>
		protected int getPreferredWidth(double pos, double width)
		{
			double end = pos + width;
			int startRounded = (int)Math.Round(pos);
			int endRounded = startRounded + (int)width;

			if ((startRounded + (int)width + 1) - end > end - endRounded)
				return (int)width;
			else
				return (int)width + 1;
		}

		/// <summary>
		/// Header shared by the rectangular element records: the touch area rounded to whole
		/// millimetres, id, layer, z, depth and midiOptions. A written Dynamic setting gives the
		/// depth; while it is unset (max 10000) the depth set by the module is kept.
		/// </summary>
		protected MidiObject.MidiElementData getMidiElementData(ELEMENTS type, int version)
		{
			MidiObject.MidiElementData data = new MidiObject.MidiElementData();
			data.midiHeader.type = (byte)type;
			data.midiHeader.version = (byte)version;
			// The casts to byte keep only the low eight bits of id and layer.
			data.id = (byte)elementId;
			data.layerNbr = (byte)layerNbr;
			data.x = (UInt16)Math.Round(touchAreaMM.X);
			// Width and height go through getPreferredWidth, so the rounded far edge stays as
			// close as possible to the real one rather than rounding the size by itself.
			data.width = (UInt16)getPreferredWidth(touchAreaMM.X, touchAreaMM.Width);
			data.y = (UInt16)Math.Round(touchAreaMM.Y);
			data.height = (UInt16)getPreferredWidth(touchAreaMM.Y, touchAreaMM.Height);
			data.z = z;
			data.depth = depth;
			Setting dynamic = settings.getSettingWithName("Dynamic");
			if (dynamic != null && dynamic.maxValue != 10000)
				data.depth = (byte)dynamic.maxValue;
			data.options = (UInt16)midiOptions;
			return data;
		}

		/// <summary>
		/// Rotates each point about the origin with x' = x cos a + y sin a and y' = -x sin a + y
		/// cos a, then shifts all points by one offset so the rotated module rectangle
		/// (0,0)-(width,height) has no negative coordinate. Without a module the input list itself
		/// is returned.
		/// </summary>
		List<GeometryPoint> rotatePoints(List<GeometryPoint> points, double angleRad)
		{
			if (module == null)
				return points;

			List<GeometryPoint> rotatedPoints = new List<GeometryPoint>();

			double point_10_x = module.sizeMM.Width * Math.Cos(angleRad) + 0 * Math.Sin(angleRad);
			double point_10_y = -module.sizeMM.Width * Math.Sin(angleRad) + 0 * Math.Cos(angleRad);
			double point_11_x = module.sizeMM.Width * Math.Cos(angleRad) + module.sizeMM.Height * Math.Sin(angleRad);
			double point_11_y = -module.sizeMM.Width * Math.Sin(angleRad) + module.sizeMM.Height * Math.Cos(angleRad);
			double point_01_x = 0 * Math.Cos(angleRad) + module.sizeMM.Height * Math.Sin(angleRad);
			double point_01_y = 0 * Math.Sin(angleRad) + module.sizeMM.Height * Math.Cos(angleRad);

			// minX and minY become the largest negative coordinate among the three rotated corners
			// other than the origin, which stays put. Example: a 100 by 50 module at 90 degrees
			// gives corners (0,-100), (50,-100) and (50,0), so minX is 0 and minY is 100, and a
			// point (10,0) becomes (0,-10) and then (0,90).
			double minX = 0;
			if (point_10_x < 0) minX = -point_10_x;
			if (point_11_x < -minX) minX = -point_11_x;
			if (point_01_x < -minX) minX = -point_01_x;

			double minY = 0;
			if (point_10_y < 0) minY = -point_10_y;
			if (point_11_y < -minY) minY = -point_11_y;
			if (point_01_y < -minY) minY = -point_01_y;

			foreach (GeometryPoint p in points)
			{
				double x = p.x * Math.Cos(angleRad) + p.y * Math.Sin(angleRad);
				double y = -p.x * Math.Sin(angleRad) + p.y * Math.Cos(angleRad);

				x += minX;
				y += minY;

				GeometryPoint newGeometryPoint = new GeometryPoint(new Point(x, y));
				rotatedPoints.Add(newGeometryPoint);
			}
			return rotatedPoints;
		}

        /// <summary>
        /// Rotates all four corners but builds the result from the images of corners 0 and 2 only,
        /// sorting each axis so width and height stay positive; for quarter turns these two are
        /// opposite corners of the rotated rectangle. Example with a 100 by 50 module at 90
        /// degrees: rect (10,0,20,5) maps corner 0 to (0,90) and corner 2 to (5,70), giving
        /// (0,70,5,20).
        /// </summary>
        Rect rotateRect(Rect rect, double angleRad)
		{
			List<GeometryPoint> tempGeometry = new List<GeometryPoint>();
			tempGeometry.Add(new GeometryPoint(new Point(rect.X, rect.Y)));
			tempGeometry.Add(new GeometryPoint(new Point(rect.X + rect.Width, rect.Y)));
			tempGeometry.Add(new GeometryPoint(new Point(rect.X + rect.Width, rect.Y + rect.Height)));
			tempGeometry.Add(new GeometryPoint(new Point(rect.X, rect.Y + rect.Height)));
			tempGeometry = rotatePoints(tempGeometry, angleRad);

			GeometryPoint pointMin = tempGeometry[0];
			GeometryPoint pointMax = tempGeometry[2];

			double xMax = pointMax.x;
			double yMax = pointMax.y;
			double xMin = pointMin.x;
			double yMin = pointMin.y;

			if (xMax > xMin)
			{
				rect.X = xMin;
				rect.Width = xMax - xMin;
			}
			else
			{
				rect.X = xMax;
				rect.Width = xMin - xMax;
			}

			if (yMax > yMin)
			{
				rect.Y = yMin;
				rect.Height = yMax - yMin;
			}
			else
			{
				rect.Y = yMax;
				rect.Height = yMin - yMax;
			}

			return rect;
		}

		/// <summary>
		/// The setter rotates by the difference between the new and old degrees, so assigning the
		/// same value again turns nothing, and 90 followed by 180 turns twice by 90. geometryMM is
		/// not rotated here.
		/// </summary>
		public int rotation
		{
			get 
			{
				return _rotation;
			}
			set
			{
				int old = _rotation;
				_rotation = value;
				double angle_rad = (_rotation - old) * Math.PI / 180;

				dimensionMM = rotateRect(dimensionMM, angle_rad);
				touchAreaMM = rotateRect(touchAreaMM, angle_rad);
			}
		}

		/// <summary>
		/// Passes through to settings.settingsDelegate, which the constructor sets to this element.
		/// </summary>
		public SettingsDelegate settingsDelegate
		{
			get
			{
				return settings.settingsDelegate;
			}
            set
            {
                settings.settingsDelegate = value;
            }
        }

		/// <summary>
		/// Virtual hooks: the base returns null here, and loadMidiData returns 0 without reading
		/// midiData.
		/// </summary>
		public virtual List<MidiObject> getMidiObjectList()
		{
			return null;
		}

		public virtual int loadMidiData(byte[] midiData, int offset)
		{
			return 0;
		}

		/// <summary>
		/// Elements flagged noBackup are left out of saved descriptions by returning null. The
		/// entry is named after the element and holds the type code, the revision and the settings'
		/// own description.
		/// </summary>
		public XmlEntry getDescription()
		{
			if(noBackup == true)
				return null;

			Dictionary<string, object> dictionary = new Dictionary<string, object>();

			dictionary["DictionaryType"] = ((int)XmlEntry.XML_TYPE.XML_TYPE_ELEMENT).ToString() ?? "";
            dictionary["Revision"] = Utils.stringFromInteger(revision);

            dictionary["Settings"] = settings.getDescription();

            return XmlEntry.getXmlEntryForObject(dictionary, name);
        }

		/// <summary>
		/// Walks the tree depth-first: an entry of setting type is applied, then its children are
		/// visited whatever their type. The first failure stops the walk and is passed up, and
		/// settings already applied stay in place.
		/// </summary>
		bool _loadSettingFromXmlDescription(XmlEntry xmlDescription, int version)
		{
			if (xmlDescription.type == XmlEntry.XML_TYPE.XML_TYPE_SETTING)
			{
				if(!loadSettingFromXmlDescription(xmlDescription, version))
					return false;
			}

			foreach (XmlEntry child in xmlDescription.children)
			{
				if(!_loadSettingFromXmlDescription(child, version))
					return false;
			}
			return true;
		}

		/// <summary>
		/// An entry with an empty name is skipped as a success; any other entry is handed to
		/// settings by name and value, and version is available to overrides.
		/// </summary>
		protected virtual bool loadSettingFromXmlDescription(XmlEntry xmlDescription, int version)
		{
			if (xmlDescription.name.Equals(""))
				return true;

            return settings.setValueOfSetting(xmlDescription.name, xmlDescription.value);
        }

		/// <summary>
		/// Two passes: the first finds the Revision child (matched case-insensitively; the last one
		/// wins; a missing one means 0), so a too-new description is rejected before any setting
		/// changes. Example: with revision 2, a saved revision 3 returns false, while revision 1
		/// loads with version 1 passed to every setting loader.
		/// </summary>
		public bool loadFromXmlDescription(XmlEntry xmlDescription)
		{
			if (xmlDescription.type != XmlEntry.XML_TYPE.XML_TYPE_ELEMENT)
				return false;

			int version = 0;

            foreach (XmlEntry child in xmlDescription.children)
            {
                if (child.name.Equals("Revision", StringComparison.OrdinalIgnoreCase))
                {
                    version = (int)Utils.integerFromString(child.value);
                }
            }

            if (version > revision)
				return false;

            foreach (XmlEntry child in xmlDescription.children)
            {
                if (child.name.Equals("SettingsList", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XmlEntry grandChild in child.children)
                    {
                        if(!_loadSettingFromXmlDescription(grandChild, version))
							return false;
                    }

                    // Runs after each SettingsList child; a failed setting returns before this
                    // call.
                    if (settings.settingsDelegate != null)
                        settings.settingsDelegate.settingsDidLoad();
                }
            }

            return true;
        }

        /// <summary>
        /// settings is created and wired up before anything else uses it, with owner and delegate
        /// both this element, so changes flow to settingDidChange. Setting rotation to 0 rotates by
        /// zero degrees.
        /// </summary>
        public Element()
        {
            name = "";
            revision = 0;
            z = 0;
            depth = 127;
			midiOptions = 0;
            settings = new Settings();
            settings.settingsName = "Settings";
            settings.owner = this;
            settings.settingsDelegate = this;
			isColorizable = true;
			invisible = false;
			rotation = 0;
			noMidi = false;
			noBackup = false;

			geometryMM = new List<GeometryPoint>();
        }

    }
}
