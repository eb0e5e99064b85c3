// Stand-in for the vendored JSONObject library: a working replacement that hands parsing and printing to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A mutable JSON node in the style of the classic JSONObject library. Objects keep their fields
/// as parallel key and value lists in insertion order; AddField appends, so a key can occur twice
/// and GetField returns the first match. Text is parsed and printed by Newtonsoft.Json. As in the
/// vendored class, <see cref="str"/> holds a string as it stands in JSON text (escape sequences
/// kept) and printing writes it as it is: callers escape and unescape nested JSON themselves.
/// </summary>
public class JSONObject
{
    private enum NodeType
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    private NodeType _type = NodeType.NULL;
    private List<string> _keys;
    private List<JSONObject> _list;
    private double _n;
    private bool _useInt;

    /// <summary>The value of a string node, unescaped; null for every other kind of node.</summary>
    public string str;

    /// <summary>
    /// The value of a number node written without a decimal point or exponent; 0 for other numbers
    /// and for every other kind of node.
    /// </summary>
    public long i;

    /// <summary>The value of a bool node; false for every other kind of node.</summary>
    public bool b;

    /// <summary>Creates a null node; adding a field turns it into an object.</summary>
    public JSONObject()
    {
    }

    /// <summary>
    /// Parses JSON text. Empty, null or malformed text gives a null node rather than an exception.
    /// With strict set, text that does not start with '{' or '[' also gives a null node. Every
    /// caller passes maxDepth -2 (no limit) and storeExcessLevels false, so the whole tree is
    /// always built and those two arguments are not used.
    /// </summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        Parse(str, strict);
    }

    /// <summary>A new null node on every read.</summary>
    public static JSONObject nullJO
    {
        get { return new JSONObject(); }
    }

    public bool IsNull
    {
        get { return _type == NodeType.NULL; }
    }

    public bool IsArray
    {
        get { return _type == NodeType.ARRAY; }
    }

    /// <summary>The number of fields or items; -1 for a node that is neither object nor array.</summary>
    public int Count
    {
        get { return _list == null ? -1 : _list.Count; }
    }

    /// <summary>
    /// An object's field names in order, one per field (the list itself, not a copy); null for every
    /// other kind of node.
    /// </summary>
    public List<string> keys
    {
        get { return _type == NodeType.OBJECT ? _keys : null; }
    }

    /// <summary>The field or item at this position, or null when the position is out of range or this holds neither.</summary>
    public JSONObject this[int index]
    {
        get { return _list != null && index >= 0 && index < _list.Count ? _list[index] : null; }
    }

    /// <summary>The first field with this name, as <see cref="GetField"/>.</summary>
    public JSONObject this[string name]
    {
        get { return GetField(name); }
    }

    /// <summary>True when the node exists at all, as in the classic library, not the node's bool value.</summary>
    public static implicit operator bool(JSONObject o)
    {
        return !ReferenceEquals(o, null);
    }

    /// <summary>The first field with this name, or null when there is none or this is not an object.</summary>
    public JSONObject GetField(string name)
    {
        if (_type == NodeType.OBJECT)
        {
            for (int index = 0; index < _keys.Count; index++)
            {
                if (_keys[index] == name)
                {
                    return _list[index];
                }
            }
        }
        return null;
    }

    public bool HasField(string name)
    {
        return _type == NodeType.OBJECT && _keys.Contains(name);
    }

    /// <summary>True only when this is an object holding every one of the names.</summary>
    public bool HasFields(string[] names)
    {
        if (_type != NodeType.OBJECT)
        {
            return false;
        }
        for (int index = 0; index < names.Length; index++)
        {
            if (!_keys.Contains(names[index]))
            {
                return false;
            }
        }
        return true;
    }

    public void AddField(string name, string val)
    {
        AddField(name, CreateString(val));
    }

    public void AddField(string name, int val)
    {
        AddField(name, CreateInteger(val));
    }

    public void AddField(string name, long val)
    {
        AddField(name, CreateInteger(val));
    }

    /// <summary>
    /// Appends the field, keeping a reference to obj rather than a copy; an existing field with the
    /// same name is kept. A null obj is ignored. A node that is not yet an object becomes one; an
    /// array's items keep their places under the keys "0", "1" and so on.
    /// </summary>
    public void AddField(string name, JSONObject obj)
    {
        if (ReferenceEquals(obj, null))
        {
            return;
        }
        if (_type != NodeType.OBJECT)
        {
            _keys = new List<string>();
            if (_type == NodeType.ARRAY)
            {
                for (int index = 0; index < _list.Count; index++)
                {
                    _keys.Add(index.ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                _list = new List<JSONObject>();
            }
            _type = NodeType.OBJECT;
            str = null;
            i = 0;
            b = false;
            _n = 0;
            _useInt = false;
        }
        _keys.Add(name);
        _list.Add(obj);
    }

    /// <summary>Removes the first field with this name, if any, and appends the new string value at the end.</summary>
    public void SetField(string name, string val)
    {
        RemoveField(name);
        AddField(name, CreateString(val));
    }

    /// <summary>Removes the first field with this name; does nothing when there is none.</summary>
    public void RemoveField(string name)
    {
        if (_type != NodeType.OBJECT)
        {
            return;
        }
        int index = _keys.IndexOf(name);
        if (index > -1)
        {
            _keys.RemoveAt(index);
            _list.RemoveAt(index);
        }
    }

    /// <summary>The node as JSON text: compact by default, tab-indented when pretty is set.</summary>
    public string Print(bool pretty = false)
    {
        using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
        {
            using (JsonTextWriter writer = new JsonTextWriter(stringWriter))
            {
                if (pretty)
                {
                    writer.Formatting = Formatting.Indented;
                    writer.IndentChar = '\t';
                    writer.Indentation = 1;
                }
                Write(writer);
                writer.Flush();
            }
            return stringWriter.ToString();
        }
    }

    /// <summary>
    /// The text signed into a request's hInfo: the compact JSON of the node as it stands, so every
    /// field added before the call (pi, g and tr included) is covered and later ones are not.
    /// </summary>
    public string PrintHash()
    {
        return Print(false);
    }

    public override string ToString()
    {
        return Print(false);
    }

    private static JSONObject CreateString(string val)
    {
        JSONObject node = new JSONObject();
        node._type = NodeType.STRING;
        node.str = val;
        return node;
    }

    private static JSONObject CreateInteger(long val)
    {
        JSONObject node = new JSONObject();
        node._type = NodeType.NUMBER;
        node.i = val;
        node._n = val;
        node._useInt = true;
        return node;
    }

    private void Parse(string text, bool strict)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        string trimmed = text.Trim(' ', '\t', '\r', '\n', '\uFEFF');
        if (trimmed.Length == 0)
        {
            return;
        }
        if (strict && trimmed[0] != '{' && trimmed[0] != '[')
        {
            return;
        }

        JToken token;
        try
        {
            using (StringReader stringReader = new StringReader(trimmed))
            {
                using (JsonTextReader reader = new JsonTextReader(stringReader))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    reader.MaxDepth = null;
                    JsonLoadSettings settings = new JsonLoadSettings();
                    settings.CommentHandling = CommentHandling.Ignore;
                    settings.LineInfoHandling = LineInfoHandling.Ignore;
                    // The classic lookup returns the first of repeated keys, so the first is kept.
                    settings.DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Ignore;
                    token = JToken.ReadFrom(reader, settings);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            return;
                        }
                    }
                }
            }
        }
        catch (JsonException)
        {
            return;
        }

        Load(token);
    }

    private void Load(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                _type = NodeType.OBJECT;
                _keys = new List<string>();
                _list = new List<JSONObject>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    JSONObject child = new JSONObject();
                    child.Load(property.Value);
                    _keys.Add(property.Name);
                    _list.Add(child);
                }
                break;
            case JTokenType.Array:
                _type = NodeType.ARRAY;
                _list = new List<JSONObject>();
                foreach (JToken item in (JArray)token)
                {
                    JSONObject child = new JSONObject();
                    child.Load(item);
                    _list.Add(child);
                }
                break;
            case JTokenType.Integer:
                _type = NodeType.NUMBER;
                object value = ((JValue)token).Value;
                if (value is BigInteger)
                {
                    // Too large for a long: kept as a double only, like a number with a fraction.
                    _n = (double)(BigInteger)value;
                }
                else
                {
                    i = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    _n = i;
                    _useInt = true;
                }
                break;
            case JTokenType.Float:
                _type = NodeType.NUMBER;
                _n = Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                break;
            case JTokenType.String:
                _type = NodeType.STRING;
                string text = JsonConvert.ToString((string)((JValue)token).Value);
                str = text.Substring(1, text.Length - 2);
                break;
            case JTokenType.Boolean:
                _type = NodeType.BOOL;
                b = (bool)((JValue)token).Value;
                break;
            default:
                _type = NodeType.NULL;
                break;
        }
    }

    private void Write(JsonWriter writer)
    {
        switch (_type)
        {
            case NodeType.OBJECT:
                writer.WriteStartObject();
                for (int index = 0; index < _list.Count; index++)
                {
                    writer.WritePropertyName(_keys[index] ?? string.Empty);
                    WriteChild(writer, _list[index]);
                }
                writer.WriteEndObject();
                break;
            case NodeType.ARRAY:
                writer.WriteStartArray();
                for (int index = 0; index < _list.Count; index++)
                {
                    WriteChild(writer, _list[index]);
                }
                writer.WriteEndArray();
                break;
            case NodeType.STRING:
                writer.WriteRawValue("\"" + (str ?? string.Empty) + "\"");
                break;
            case NodeType.NUMBER:
                if (_useInt)
                {
                    writer.WriteValue(i);
                }
                else
                {
                    writer.WriteValue(_n);
                }
                break;
            case NodeType.BOOL:
                writer.WriteValue(b);
                break;
            default:
                writer.WriteNull();
                break;
        }
    }

    private static void WriteChild(JsonWriter writer, JSONObject child)
    {
        if (ReferenceEquals(child, null))
        {
            writer.WriteNull();
        }
        else
        {
            child.Write(writer);
        }
    }
}
