using IniParser.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Manager singleton for reading and writing config values for static variables in the project.
/// </summary>
public class ConfigManager : MonoService<ConfigManager>
{
    // A datastructure used to store type, static field, and description data.
    public class Trio
    {
        public Type Key;
        public FieldInfo Value;
        public string Comment;

        /// <summary>
        /// Pairs the declaring type and Config field with its description while UpdFields groups
        /// them.
        /// </summary>
        public Trio(Type key, FieldInfo value, string comment)
        {
            Key = key;
            Value = value;
            Comment = comment;
        }
    }

    /// <summary>
    /// The main data structure of the class. The key of the outter dictionary is the name of the class containing the static variables.
    /// The key of the inner dictionary is the name of the static variable. The value is a <see cref="IniParser.FieldInfoCommentAssociation" /> containing a <see cref="FieldInfo" /> value
    /// and a string for the comment on the variable.
    /// </summary>
    public Dictionary<string, Dictionary<string, IniParser.FieldInfoCommentAssociation>> fieldsMap = new Dictionary<string, Dictionary<string, IniParser.FieldInfoCommentAssociation>>();

    /// <summary>
    /// The data parser object. It is responsible for saving and loading the config files.
    /// </summary>
    protected IniParser.IIniDataParser DataParser = new IniParser.JsonIniParser();

    protected override void Awake()
    {
        base.Awake();
        UpdFields();
        LoadFromConfig();
    }

    /// <summary>
    /// Gets  the ini data object. This object is what the data parser uses to save to the config files.
    /// Essentially, it represents the config file.
    /// </summary>
    /// <returns></returns>
    public IniData GetIniData()
    {
        // Builds one section per class and one key per field, valued by the current field value's
        // ToString. A null field value throws here.
        IniData data = new IniData();

        foreach (string s in fieldsMap.Keys)
        {
            data.Sections.AddSection(s);

            foreach (string st in fieldsMap[s].Keys)
            {
                var section = data.Sections.GetSectionData(s);
                section.Keys.AddKey(st, fieldsMap[s][st].FieldInfo.GetValue(fieldsMap[s][st].FieldInfo).ToString(), fieldsMap[s][st].Comment);
            }
        }

        return data;
    }

    /// <summary>
    /// Updates the fields map using Linq reflection.
    /// </summary>
    public void UpdFields()
    {
        List<Trio> ts = new List<Trio>();

        // All fields in any class that are attributed as <see cref="Config" /> and that are static and not constant.
        var an = from b in System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                 from fls in b.GetFields()
                 select new { b, fls } into a
                 where a.fls.GetCustomAttributes(typeof(Config), false).Count(atr => atr.GetType() == typeof(Config)) > 0 &&
                       a.fls.IsStatic && !a.fls.IsLiteral
                 select a;

        
        // Project all classContainsConfigVariable members to new label
        var selected = an.Select(a => new Trio(a.b, a.fls, (a.fls.GetCustomAttributes(typeof(Config), false)[0] as Config).Description));

        ts = selected.ToList();
        
        // The map is rebuilt on each call. It is empty until UpdFields first runs, and
        // LoadFromConfig sets nothing before then.
        fieldsMap = new Dictionary<string, Dictionary<string, IniParser.FieldInfoCommentAssociation>>();

        for (int i = 0; i < ts.Count; i++)
        {
            // Sections are keyed by Type.ToString(), the namespace-qualified name, which is also
            // the section name written to the file.
            string key = ts[i].Key.ToString();

            if (!fieldsMap.ContainsKey(key))
            {
                Dictionary<string, IniParser.FieldInfoCommentAssociation> dic = new Dictionary<string, IniParser.FieldInfoCommentAssociation>();
                dic.Add(ts[i].Value.Name, new IniParser.FieldInfoCommentAssociation(ts[i].Value, ts[i].Comment));

                fieldsMap.Add(key, dic);
            }
            else
            {
                fieldsMap[key].Add(ts[i].Value.Name, new IniParser.FieldInfoCommentAssociation(ts[i].Value, ts[i].Comment));
            }
        }
    }

    /// <summary>
    /// Gets the description of a field in the fields map.
    /// </summary>
    /// <param name="type">The containing class represented as a <see cref="Type" /> variable.</param>
    /// <param name="fieldName">The name of the field.</param>
    /// <returns></returns>
    public string GetDescription(Type type, string fieldName)
    {
        // Matches on type.Name, the short name without namespace.
        if(fieldsMap.ContainsKey(type.Name) && fieldsMap[type.Name].ContainsKey(fieldName))
        {
            return fieldsMap[type.Name][fieldName].Comment;
        }

        return "Description not found";
    }

    /// <summary>
    /// Creates the ini data set using the data parser.
    /// </summary>
    /// <param name="data">The ini data.</param>
    public void CreateConfigFiles(IniData data)
    {
        DataParser.CreateConfigFiles(data);
    }

    /// <summary>
    /// Loads the data from the config files into the static varibles in the fields map using the data parser.
    /// </summary>
    public void LoadFromConfig()
    {
        IniData data = DataParser.LoadFromConfig();

        foreach (SectionData d in data.Sections)
        {
            foreach (KeyData kd in d.Keys)
            {
                // File entries without a matching field are skipped; fields absent from the file
                // keep their values.
                if (fieldsMap.ContainsKey(d.SectionName) && fieldsMap[d.SectionName].ContainsKey(kd.KeyName))
                {
                    FieldInfo info = fieldsMap[d.SectionName][kd.KeyName].FieldInfo;

                    SetValue(info, kd.Value);
                }
            }
        }
    }

    /// <summary>
    /// Tries to set the field info value given a generic value and information about the field to be modified.
    /// </summary>
    /// <param name="fInfo">The <see cref="FieldInfo" /> reflection object that contains information about the static variable to be modified.</param>
    /// <param name="value">The new value.</param>
    public static void SetValue(FieldInfo fInfo, string value)
    {
        // Compares text forms, so any loaded value that differs from the current one is logged.
        if(fInfo.GetValue(fInfo).ToString() != value)
        {
            // This case could cause a bug, so it is logged.
            Debug.LogError("CONFIG MISMATCH: [" + fInfo.Name + "] (" + fInfo.GetValue(fInfo).ToString() + ") != (" + value + ")");
        }

        // Each type matches at most one branch, and other types are left unchanged. The built-in
        // Parse calls use the current culture and throw FormatException on unparseable text.
        Type t = fInfo.FieldType;

        if (t == typeof(string))
        {
            fInfo.SetValue(fInfo, value);
        }

        if (t == typeof(int))
        {
            fInfo.SetValue(fInfo, int.Parse(value));
        }

        if (t == typeof(uint))
        {
            fInfo.SetValue(fInfo, uint.Parse(value));
        }

        if (t == typeof(long))
        {
            fInfo.SetValue(fInfo, long.Parse(value));
        }

        if (t == typeof(ulong))
        {
            fInfo.SetValue(fInfo, ulong.Parse(value));
        }

        if (t == typeof(float))
        {
            fInfo.SetValue(fInfo, float.Parse(value));
        }

        if (t == typeof(double))
        {
            fInfo.SetValue(fInfo, double.Parse(value));
        }

        if (t == typeof(bool))
        {
            fInfo.SetValue(fInfo, bool.Parse(value));
        }

        if (t == typeof(char))
        {
            fInfo.SetValue(fInfo, char.Parse(value));
        }

        if (t == typeof(short))
        {
            fInfo.SetValue(fInfo, short.Parse(value));
        }

        if (t == typeof(byte))
        {
            fInfo.SetValue(fInfo, byte.Parse(value));
        }

        if (t == typeof(Vector2))
        {
            fInfo.SetValue(fInfo, ParsePrimitives.ParseVector2(value));
        }

        if (t == typeof(Vector3))
        {
            fInfo.SetValue(fInfo, ParsePrimitives.ParseVector3(value));
        }

        if (t == typeof(Vector4))
        {
            fInfo.SetValue(fInfo, ParsePrimitives.ParseVector4(value));
        }

        if (t == typeof(Quaternion))
        {
            fInfo.SetValue(fInfo, ParsePrimitives.ParseQuaternion(value));
        }

        if (t == typeof(Color))
        {
            fInfo.SetValue(fInfo, ParsePrimitives.ParseColor(value));
        }

        if (t.IsEnum)
        {
            fInfo.SetValue(fInfo, Enum.Parse(t, value));
        }
    }

    /// <summary>
    /// Overwrites the config file values and then updates the config files.
    /// </summary>
    public void Save()
    {
        // Order matters here. Refreshing the map and then loading makes file values win over code
        // values. Writing back keeps them, adds new fields with current values, and drops entries
        // whose field no longer exists.
        UpdFields();

        // Load config file values so that we keep all the values.
        LoadFromConfig();

        CreateConfigFiles(GetIniData());
    }

    /// <summary>
    /// Overwrites the config file values.
    /// </summary>
    public void OverwriteSave()
    {
        // Writes current in-memory values, replacing whatever the file held.
        UpdFields();

        CreateConfigFiles(GetIniData());
    }
}
