using System;
using System.Collections.Generic;

using Assert = IniParser.Helpers.Assert;
using IniParser.Model;

using Newtonsoft.Json;

namespace IniParser
{
    /// <summary>
    /// Class responsible for parsing and saving the Json format files.
    /// </summary>
    public class JsonIniParser : IIniDataParser
    {
        /// <summary>
        /// Both loading and saving go through the DataAssistant service as one JSON string; no file
        /// path is handled here.
        /// </summary>
        public JsonIniParser()
        {
        }

        /// <summary>
        /// Disregard.
        /// </summary>
        public void Configure()
        {
        }

        /// <summary>
        /// Parses the ini data set from the json string.
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public IniData ParseIni(string jsonString)
        {
            JsonCompatibleClassCollection data = JsonConvert.DeserializeObject<JsonCompatibleClassCollection>(jsonString);

            IniData ret = new IniData();

            foreach(JsonCompatibleClassInfo inf in data.ClassInfo)
            {
                SectionData target = new SectionData(inf.ClassName);

                foreach(KeyValuePair<string, JsonCompatibleFieldInfo> kvp in inf.Fields)
                {
                    KeyData kd = new KeyData(kvp.Key);
                    // Each field carries one comment, but on save several comments are joined with
                    // ". ", so "a" and "b" come back as "a. b".
                    kd.Comments.Add(kvp.Value.Comment);
                    kd.Value = kvp.Value.Value;

                    target.Keys.AddKey(kd);
                }

                ret.Sections.Add(target);
            }

            return ret;
        }

        /// <summary>
        /// Converts ini data to a json string.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ConvertIniDataToJson(IniData data)
        {
            JsonCompatibleClassCollection res = new JsonCompatibleClassCollection();

            foreach(SectionData sd in data.Sections)
            {
                JsonCompatibleClassInfo info = new JsonCompatibleClassInfo();
                info.ClassName = sd.SectionName;

                foreach(KeyData kd in sd.Keys)
                {
                    JsonCompatibleFieldInfo fi = new JsonCompatibleFieldInfo();

                    fi.Comment = String.Join(". ", kd.Comments.ToArray());
                    fi.Value = kd.Value;

                    // Dictionary.Add throws ArgumentException if a section holds two keys with the
                    // same name.
                    info.Fields.Add(kd.KeyName, fi);
                }

                res.ClassInfo.Add(info);
            }

            // Uses default settings: no indentation, and a null Comment or Value is written as
            // null.
            return JsonConvert.SerializeObject(res);
        }

        /// <summary>
        /// Loads the <see cref="IniData" /> dataset from the config file.
        /// </summary>
        /// <returns></returns>
        public IniData LoadFromConfig()
        {
            // Get all the data from the save file.
            string thisData = MonoService<DataAssistant>.Instance.GetConfigString();

            // Now convert it to fields.
            return ParseIni(thisData);
        }

        /// <summary>
        /// Writes the <see cref="IniData" /> dataset to a config file.
        /// </summary>
        /// <param name="data">Data to write.</param>
        public void CreateConfigFiles(IniData data)
        {
            MonoService<DataAssistant>.Instance.SaveConfigString(ConvertIniDataToJson(data));
        }
    }
}
