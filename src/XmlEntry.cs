/*
 * Holds a tree of typed entries with name, value, children and depth, and converts it to and from
 * a simple XML-like text. getXmlEntryFromDescription reads text line by line with a per-line
 * character state machine, keeping stacks of open tag names and entries so each new tag becomes a
 * child of the innermost open one. getXmlEntryForObject builds the same tree from arrays, lists,
 * dictionaries and strings. getStringDescription writes a tree back as indented text, using the
 * levels that addChild and the level setter keep equal to depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace editor
{
    public class XmlEntry
    {
        /// <summary>
        /// Numbering starts at 1, so a type left at its default 0 matches no member; each member
        /// pairs with the tag name the parser reads and _getStringDescription writes.
        /// </summary>
        public enum XML_TYPE
        {
            XML_TYPE_INTEGER = 1,           // <Integer>
            XML_TYPE_STRING,                // <String>
            XML_TYPE_ARRAY,                 // <Array>
            XML_TYPE_LIBRARY,               // <Library>
            XML_TYPE_COLLECTION,            // <Collection>
            XML_TYPE_MODULE,                // <Module>
            XML_TYPE_ELEMENT,               // <Element>
            XML_TYPE_SETTINGS,              // <Settings>
            XML_TYPE_SETTING,               // <Setting>
            XML_TYPE_FOLDER,                // <Folder>
        };

        /// <summary>
        /// Parser states within one line: outside a tag, reading the tag name, between attributes,
        /// and reading an attribute value.
        /// </summary>
        private enum STATE
        {
            STATE_IDLE = 0,
            STATE_TAG,
            STATE_ATTRIBUTE,
            STATE_VALUE,
        };

        /// <summary>
        /// Stays 0 on entries from the parameterless constructor until assigned.
        /// </summary>
        public XML_TYPE type;
        /// <summary>
        /// A null name or value is left out of the written tag; the parser fills them only from
        /// name and value attributes.
        /// </summary>
        public String name;
        public String value;
        public List<XmlEntry> children;
        private int _level;
        /// <summary>
        /// Depth in the tree, used as the number of tabs when writing.
        /// </summary>
        public int level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
                // Setting a level renumbers the whole subtree: a root, child and grandchild at 0,
                // 1, 2 become 3, 4, 5 when the root is set to 3.
                foreach(XmlEntry entry in children)
                {
                    entry.level = value + 1;
                }
            }
        }

        /// <summary>
        /// Returns the first top-level entry, or null for an unknown tag name, a closing tag that
        /// does not match the innermost open one, an unquoted '=' inside a value, or text with no
        /// tag.
        /// </summary>
        public static XmlEntry getXmlEntryFromDescription(String description)
        {
            // typeNames and currentLevel are parallel stacks of open tag names and entries; the ""
            // name and baseEntry at the bottom let the first tag attach to baseEntry and make a
            // closing tag with nothing open fail the name check.
            List<String> typeNames = new List<string>();
            typeNames.Add("");
            List<XmlEntry> currentLevel = new List<XmlEntry>();
            XmlEntry baseEntry = new XmlEntry();
            currentLevel.Add(baseEntry);

            using (StringReader reader = new StringReader(description))
            {
                String line = string.Empty;
                // The loop ends through the break on a null line.
                do
                {
                    line = reader.ReadLine();
                    if(line == null)
                    {
                        break;
                    }

                    // Per-line state starts fresh on every line, so a tag or quoted value is not
                    // continued onto the next line; only the two stacks carry over.
                    STATE state = STATE.STATE_IDLE;
                    String currentTypeName = null;
                    String currentName = null;
                    string currentValue = "";
                    XmlEntry currentEntry = null;
                    bool closingTag = false;
                    bool valueQuote = false;
                    // Set on '?' to drop the rest of the line, so the declaration line written by
                    // getStringDescription is skipped.
                    bool ignoreChars = false;
                    foreach(char c in line)
                    {
                        if(ignoreChars)
                        {
                            break;
                        }

                        switch(state)
                        {
                            case STATE.STATE_IDLE:
                                {
                                    //idle state
                                    if(c == '<')
                                    {
                                        // Each tag on the line gets its own entry, and opens
                                        // unless it starts with '/'.
                                        currentEntry = null;
                                        closingTag = false;
                                        state = STATE.STATE_TAG;
                                        continue;
                                    }

                                    continue;
                                }
                            case STATE.STATE_TAG:
                                {
                                    // '/' marks a closing tag only before any name character;
                                    // after the name it is handled below.
                                    if(c == '/' && currentTypeName == null)
                                    {
                                        closingTag = true;
                                        continue;
                                    }
                                    else if(c == '?')
                                    {
                                        ignoreChars = true;
                                        continue;
                                    }
                                    else if(c == ' ' || c == '\t' || c == '>' || c == '/')
                                    {
                                        // Leading whitespace after '<' is skipped. A later '>'
                                        // with no name does nothing. A '/' after the name, as in
                                        // "<Array/>", closes the tag it opens.
                                        if(currentTypeName == null)
                                        {
                                            continue;
                                        }
                                        if(!closingTag)
                                        {
                                            // An entry is created once per tag, from the name read
                                            // so far.
                                            if(currentEntry == null)
                                            {
                                                // Names match ignoring case; any other name aborts
                                                // the whole parse with null, dropping the partial
                                                // tree.
                                                if(currentTypeName.Equals("Integer", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_INTEGER, null, null);
                                                }
                                                else if(currentTypeName.Equals("String", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_STRING, null, null);
                                                }
                                                else if(currentTypeName.Equals("Array", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_ARRAY, null, null);
                                                }
                                                else if(currentTypeName.Equals("Library", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_LIBRARY, null, null);
                                                }
                                                else if(currentTypeName.Equals("Collection", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_COLLECTION, null, null);
                                                }
                                                else if(currentTypeName.Equals("Module", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_MODULE, null, null);
                                                }
                                                else if(currentTypeName.Equals("Element", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_ELEMENT, null, null);
                                                }
                                                else if(currentTypeName.Equals("Settings", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_SETTINGS, null, null);
                                                }
                                                else if(currentTypeName.Equals("Setting", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_SETTING, null, null);
                                                }
                                                else if(currentTypeName.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    currentEntry = new XmlEntry(XML_TYPE.XML_TYPE_FOLDER, null, null);
                                                }
                                                else
                                                {
                                                    return null;
                                                }

                                                XmlEntry lastEntry = currentLevel.Last();
                                                if(lastEntry != null)
                                                {
                                                    lastEntry.addChild(currentEntry);
                                                }
                                                // Attaching at open time means tags still open when
                                                // the text ends stay in the result; the entry is
                                                // parent of later tags until it is popped.
                                                currentLevel.Add(currentEntry);

                                                typeNames.Add(currentTypeName);

                                                currentTypeName = null;
                                            }

                                            // The '>' itself is consumed here, so after a bare
                                            // "<Array>" the state stays ATTRIBUTE until the line
                                            // ends.
                                            state = STATE.STATE_ATTRIBUTE;
                                            if(c == '/')
                                            {
                                                // The same '/' is handled again by the attribute
                                                // case, which pops the entry just pushed, so
                                                // "<Array/>" opens and closes in one step.
                                                goto case STATE.STATE_ATTRIBUTE;
                                            }
                                            continue;
                                        }

                                        // For a closing tag the name must equal the innermost open
                                        // name ignoring case; "</String>" after "<Array>" returns
                                        // null.
                                        if(!typeNames.Last().Equals(currentTypeName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            return null;
                                        }

                                        // Both stacks are popped together so their lengths stay
                                        // equal.
                                        typeNames.RemoveAt(typeNames.Count() - 1);
                                        currentLevel.RemoveAt(currentLevel.Count() - 1);

                                        currentTypeName = null;
                                        state = STATE.STATE_IDLE;
                                        continue;
                                    }

                                    if(currentTypeName == null) { currentTypeName = ""; }

                                    currentTypeName += c.ToString(); //general chars (type names)
                                    continue;
                                }
                            case STATE.STATE_ATTRIBUTE:
                                {
                                    if(c == ' ' || c == '\t')
                                    {
                                        if(currentName != null)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else if(c == '>')
                                    {
                                        // '>' ends the opening tag while the entry stays on the
                                        // stacks for the following lines.
                                        currentName = null;
                                        state = STATE.STATE_IDLE;
                                        continue;
                                    }
                                    else if (c == '/')
                                    {
                                        //self closing tag
                                        typeNames.RemoveAt(typeNames.Count() - 1);
                                        // Removes the entry created by this tag, so no later tag
                                        // becomes its child.
                                        currentLevel.RemoveAt(currentLevel.Count() - 1);

                                        continue;
                                    }
                                    else if(c == '=')
                                    {
                                        // valueQuote stays false until the opening quote arrives.
                                        state = STATE.STATE_VALUE;
                                        valueQuote = false;

                                        continue;
                                    }

                                    if(currentName == null) { currentName = ""; }

                                    currentName += c.ToString();
                                    continue;
                                }
                            case STATE.STATE_VALUE:
                                {
                                    if(c == '"')
                                    {
                                        // The first quote opens the value and the second closes
                                        // it; only then is the value stored.
                                        if(!valueQuote)
                                        {
                                            valueQuote = true;
                                        }
                                        else
                                        {
                                            //finish attribute
                                            valueQuote = false;
                                            // Only name and value attributes are kept; other
                                            // attribute names are read and dropped.
                                            if(currentName.Equals("name", StringComparison.OrdinalIgnoreCase))
                                            {
                                                currentEntry.name = currentValue;
                                            }
                                            else if(currentName.Equals("value", StringComparison.OrdinalIgnoreCase))
                                            {
                                                currentEntry.value = currentValue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if(!valueQuote)
                                        {
                                            // After a closing quote the state remains VALUE; the
                                            // next unquoted space, tab or '>' clears the attribute
                                            // name and value so the next attribute starts empty.
                                            if(c == ' ' || c == '\t' || c == '>')
                                            {
                                                currentName = null;
                                                currentValue = "";

                                                if(c == '>')
                                                {
                                                    state = STATE.STATE_IDLE;
                                                    continue; //here we dont want to read this char as name
                                                }
                                                else
                                                {
                                                    state = STATE.STATE_ATTRIBUTE;
                                                    continue; //here we dont want to read this char as name
                                                }
                                            }
                                        }

                                        // An unquoted '/', as in value="b"/>, pops the entry;
                                        // inside quotes '/' and '=' are kept as value text.
                                        if(!valueQuote && c == '/')
                                        {
                                            //close tag
                                            typeNames.RemoveAt(typeNames.Count() - 1);
                                            currentLevel.RemoveAt(currentLevel.Count() - 1);
                                        }
                                        else
                                        {
                                            if(!valueQuote && c == '=')
                                            {
                                                // An unquoted '=' here, as in name==, rejects the
                                                // whole description.
                                                return null;
                                            }

                                            if(currentValue == null)
                                            {
                                                currentValue = "";
                                            }

                                            currentValue += c.ToString();
                                        }
                                    }

                                    continue;
                                }
                        }
                    }
                }
                while(line != null);
            }

            if(baseEntry.children.Count() == 0)
            {
                return null;
            }

            // Only the first top-level entry is returned; later siblings are dropped.
            return baseEntry.children[0];
        }

        /// <summary>
        /// Converts an object graph into an entry tree: an XmlEntry is used as is, object[] and
        /// List&lt;object&gt; become Array entries, Dictionary&lt;string, object&gt; is typed by
        /// its DictionaryType key, and a string becomes a String entry; any other value, such as a
        /// boxed int, gives null and is skipped by the caller.
        /// </summary>
        public static XmlEntry getXmlEntryForObject(object obj, string name)
        {
            // A null element is left out of its parent like any other unsupported value.
            if(obj == null)
            {
                return null;
            }

            XmlEntry entry = new XmlEntry();
            entry.name = name;

            // Exact type comparisons, so subclasses of XmlEntry, List<object> or
            // Dictionary<string, object> fall through to null, while the object[] test uses is and
            // so also accepts arrays such as string[].
            if(obj.GetType() == typeof(XmlEntry)) //custom setting
            {
                // The given instance itself is returned, so the name argument is ignored and the
                // caller's addChild sets the level of that same instance.
                entry = (XmlEntry)obj;
            }
            else if(obj is object[]) //array
            {
                entry.type = XML_TYPE.XML_TYPE_ARRAY;
                foreach(object arrayObj in (object[])obj)
                {
                    // Items get a null name, which the writer omits, unlike the constructor's ""
                    // which would print an empty name attribute.
                    XmlEntry arrayEntry = getXmlEntryForObject(arrayObj, null);
                    if(arrayEntry != null)
                    {
                        entry.addChild(arrayEntry);
                    }
                }
            }
            else if(obj.GetType() == typeof(List<object>)) //list object
            {
                entry.type = XML_TYPE.XML_TYPE_ARRAY;
                foreach(object listObj in (List<object>)obj)
                {
                    XmlEntry arrayEntry = getXmlEntryForObject(listObj, null);
                    if(arrayEntry != null)
                    {
                        entry.addChild(arrayEntry);
                    }
                }
            }
            else if(obj.GetType() == typeof(Dictionary<string, object>)) //dictionary object
            {
                Dictionary<string, object> dictionaryEntry = (Dictionary<string, object>)obj;
                // DictionaryType must be present and hold the enum's number as a string, e.g. "9"
                // gives XML_TYPE_SETTING; a missing key, a non-string value or non-numeric text
                // throws.
                String typeString = (String)dictionaryEntry["DictionaryType"];
                entry.type = (XML_TYPE)int.Parse(typeString);
                if(entry.type == XML_TYPE.XML_TYPE_SETTING)
                {
                    //settings are dictionary objects with a name and children
                    entry.name = (String)dictionaryEntry["Name"];
                    // Name and Value keys must be present here too.
                    entry.value = (String)dictionaryEntry["Value"];
                    if(dictionaryEntry.ContainsKey("Children"))
                    {
                        // The optional Children value becomes a single child entry named Children.
                        XmlEntry childrenEntry = getXmlEntryForObject(dictionaryEntry["Children"], "Children");
                        if(childrenEntry != null)
                        {
                            entry.addChild(childrenEntry);
                        }
                    }
                }
                else
                {
                    // Every other key becomes a child named by that key, in the dictionary's
                    // enumeration order.
                    foreach(KeyValuePair<string, object> pair in dictionaryEntry)
                    {
                        if(!pair.Key.Equals("DictionaryType"))
                        {
                            XmlEntry pairEntry = getXmlEntryForObject(pair.Value, pair.Key);
                            if(pairEntry != null)
                            {
                                entry.addChild(pairEntry);
                            }
                        }
                    }
                }
            }
            else if(obj.GetType() == typeof(string)) //string object
            {
                entry.type = XML_TYPE.XML_TYPE_STRING;
                entry.value = (string)obj;
            }
            else
            {
                return null;
            }

            return entry;
        }

        //returns the value of the first direct child with the given name
        public String getValueForEntry(String name)
        {
            // Compares ordinally and case-sensitively over direct children only; null comes back
            // both when nothing matches and when the match has a null value.
            foreach(XmlEntry child in children)
            {
                if(string.Equals(child.name, name))
                {
                    return child.value;
                }
            }

            return null;
        }

        public void addChild(XmlEntry child)
        {
            children.Add(child);
            // Set after adding so the level setter renumbers the child's whole subtree: under a
            // level 2 parent the child becomes 3 and its children 4.
            child.level = this.level + 1;
        }

        public String getStringDescription()
        {
            String stringDescription = "";

            // The parser skips this line because it starts with "<?".
            stringDescription += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";
            stringDescription += _getStringDescription();

            return stringDescription;
        }

        /// <summary>
        /// Writes this entry and, recursively, its children, each indented one tab per level; a
        /// childless entry self-closes, otherwise the open tag, children and closing tag follow. An
        /// Array at level 0 with null name and value holding one String named a gives
        /// &lt;Array&gt;, then a tab and &lt;String name="a" /&gt;, then &lt;/Array&gt;, one per
        /// line.
        /// </summary>
        private String _getStringDescription()
        {
            String stringDescription = "";

            String typeName;
            switch(type)
            {
                case XML_TYPE.XML_TYPE_INTEGER:
                    typeName = "Integer";
                    break;
                case XML_TYPE.XML_TYPE_STRING:
                    typeName = "String";
                    break;
                case XML_TYPE.XML_TYPE_ARRAY:
                    typeName = "Array";
                    break;
                case XML_TYPE.XML_TYPE_LIBRARY:
                    typeName = "Library";
                    break;
                case XML_TYPE.XML_TYPE_COLLECTION:
                    typeName = "Collection";
                    break;
                case XML_TYPE.XML_TYPE_MODULE:
                    typeName = "Module";
                    break;
                case XML_TYPE.XML_TYPE_ELEMENT:
                    typeName = "Element";
                    break;
                case XML_TYPE.XML_TYPE_SETTINGS:
                    typeName = "Settings";
                    break;
                case XML_TYPE.XML_TYPE_SETTING:
                    typeName = "Setting";
                    break;
                case XML_TYPE.XML_TYPE_FOLDER:
                    typeName = "Folder";
                    break;
                default:
                    // The default type 0 lands here; a parent appends the null as empty text, so
                    // the entry and its subtree drop out of the output.
                    return null;
            }

            for(int i = 0; i < this.level; i++) { stringDescription += "\t"; }

            stringDescription += "<" + typeName;

            if(this.name != null)
            {
                // Name and value are written as they are, with no escaping.
                stringDescription += " name=\"" + this.name + "\"";
            }

            if(this.value != null)
            {
                stringDescription += " value=\"" + this.value + "\"";
            }

            if(children.Count() == 0)
            {
                // The parser reads this " />" as a self-closing tag.
                stringDescription += " />\n";
            }
            else
            {
                stringDescription += ">\n";

                foreach(XmlEntry entry in children)
                {
                    stringDescription += entry._getStringDescription();
                }

                for(int i = 0; i < this.level; i++) { stringDescription += "\t"; }
                // The closing tag gets the same indent as its opening tag.
                stringDescription += "</" + typeName + ">\n";
            }

            return stringDescription;
        }

        public XmlEntry(XML_TYPE type, String name, String value)
            : this()
        {
            // Chaining to the parameterless constructor creates the children list first.
            this.type = type;
            this.name = name;
            this.value = value;
        }

        public XmlEntry()
        {
            // The list must exist before level is assigned, because the level setter walks the
            // children.
            this.children = new List<XmlEntry>();
            this.level = 0;
            // Entries default to an empty name; the typed constructor replaces it with its
            // argument, even null.
            this.name = "";
        }
    }
}
