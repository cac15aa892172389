/*
 * Reads a JSON file into a two-level model: each top-level object becomes a ConfigGroup, and each
 * object inside a group becomes a ConfigParam. A ConfigParam holds a type, description, value and
 * default, and for enums a list of allowed string choices. Non-object values at either level are
 * skipped. For {"net": {"ip": {"type": "string", ...}}, "ver": 3}, Load yields one group "net"
 * with one parameter "ip", and "ver" is ignored.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace v275TrayApp
{
    public class ConfigFile
    {
        /// <summary>
        /// Filled only by Load; a second Load appends to the groups already held rather than
        /// replacing them.
        /// </summary>
        List<ConfigGroup> _groups;

        public ConfigFile()
        {
            _groups = new List<ConfigGroup>();
        }

        /// <summary>
        /// Returns true only when the file exists and parses as a JSON object. A missing file
        /// returns false without logging, while read or parse errors are logged to the console and
        /// also return false, before any group is added.
        /// </summary>
        public bool Load(string configFilePath)
        {
            try
            {
                if (File.Exists(configFilePath))
                {
                    var jsonStr = File.ReadAllText(configFilePath);
                    var json = JObject.Parse(jsonStr);
                    foreach (var prop in json)
                    {
                        if (prop.Value.Type == JTokenType.Object)
                        {
                            _groups.Add(new ConfigGroup(prop.Key, (JObject) prop.Value));
                        }
                    }
                    return true;
                }
            }
            catch(Exception e)
            {
                Console.WriteLine($"Exception thrown trying to load config file {configFilePath} : {e.Message}");
            }
            return false;
        }
        

    }

    public class ConfigGroup
    {
        List<ConfigParam> _params;

        /// <summary>
        /// Keeps only the object-valued children of groupObject, and each child's key becomes the
        /// parameter name.
        /// </summary>
        public ConfigGroup(string groupName, JObject groupObject)
        {
            Name = groupName;
            _params = new List<ConfigParam>();
            foreach (var prop in groupObject)
            {
                if (prop.Value.Type == JTokenType.Object)
                {
                    _params.Add(new ConfigParam(prop.Key, (JObject) prop.Value));
                }
            }
        }

        public string Name { get; set; }
    }

    public class ConfigParam
    {
        List<string> _source;

        public ConfigParam(string paramName, JObject token)
        {
            Name = paramName;
            _source = new List<string>();
            // Fields are read in this order, and any read that throws ends the block silently.
            // That field, the ones after it and Source then keep their defaults (null or empty).
            try
            {
                Type = token.SelectToken("type").Value<string>();
                Description = token.SelectToken("description").Value<string>();
                Value = token.SelectToken("value").Value<string>();
                Default = token.SelectToken("default").Value<string>();
                if(Type == "enum")
                {
                    // Only string entries of an array source are kept; other entry types are
                    // dropped, and a missing or non-array source leaves the list empty.
                    var source = token.SelectToken("source");
                    if((source != null) && (source.Type == JTokenType.Array))
                    {
                        foreach(var sourceToken in source)
                        {
                            if(sourceToken.Type == JTokenType.String)
                            {
                                _source.Add(sourceToken.Value<string>());
                            }
                        }
                    }
                }
            }
            catch
            {

            }

        }

        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public string Default { get; set; }
        public List<string> Source
        {
            get { return _source; }
        }
    }
}
