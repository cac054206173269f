using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonExtract
{
    /// <summary>
    /// Creates C# source code files that represent the full structure of a given Json object.
    /// Each Json sub-object will be saved as an additional C# source code file.
    /// 
    /// Use the ConsoleApp application to test this library.
    /// </summary>
    public class JEx
    {
        #region Fields

        /// <summary>
        /// Maps a JSON token type to the C# type name written into generated properties; types
        /// missing from the map produce an error comment instead of a property.
        /// </summary>
        private Dictionary<JTokenType, string> _typeMap;

        /// <summary>
        /// Class names already taken in the current extraction; ignoring case keeps two names from
        /// sharing a file on a case-insensitive disk.
        /// </summary>
        private HashSet<string> _classNames;

        #endregion

        #region Ctor

        public JEx()
        {
            _typeMap = new Dictionary<JTokenType, string>();

            // The array and object entries are format patterns; ResolveArray fills in the array
            // pattern for nested arrays, and the object names are built by WriteObject.
            _typeMap.Add(JTokenType.Array, "{0}[]");
            _typeMap.Add(JTokenType.Boolean, "bool");
            _typeMap.Add(JTokenType.Bytes, "byte[]");
            _typeMap.Add(JTokenType.Comment, "string");
            _typeMap.Add(JTokenType.Date, "DateTime");
            _typeMap.Add(JTokenType.Float, "float");
            _typeMap.Add(JTokenType.Guid, "Guid");
            _typeMap.Add(JTokenType.Integer, "long");
            _typeMap.Add(JTokenType.Object, "jx_{0}");
            _typeMap.Add(JTokenType.String, "string");
            _typeMap.Add(JTokenType.TimeSpan, "TimeSpan");
            _typeMap.Add(JTokenType.Undefined, "object");
            _typeMap.Add(JTokenType.Uri, "Uri");
        }

        #endregion
        #region Methods

        /// <summary>
        /// Extracts the Json object structure into C# source code files.
        /// </summary>
        /// <param name="jsonPath">Path to the Json object on disk.</param>
        /// <param name="outputDir">Directory where the C# classes will be created in.</param>
        /// <param name="mainClassName">Name of the class that represents the parent object.</param>
        public void Extract(string jsonPath, string outputDir, string mainClassName)
        {
            // Create the output directory if it doesn't exist.
            if(!Directory.Exists(outputDir))
                Directory.CreateDirectory(outputDir);

            // Read in the Json object from disk.
            string json = string.Empty;
            using(StreamReader sr = new StreamReader(jsonPath))
                json = sr.ReadToEnd();

            // Extract the object structure into C# source code files.
            JObject jObj = JObject.Parse(json);
            _classNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { mainClassName };
            // The return value is the main class name, which nothing here needs.
            WriteObject(outputDir, mainClassName, jObj);
        }

        /// <summary>
        /// Returns the generated type name, for example className "address" gives "jx_address", so
        /// the caller can use it as the property type.
        /// </summary>
        private string WriteObject(string outputDir, string className, JObject jObj)
        {
            // Create the source code file.
            using StreamWriter sw = File.CreateText(GetOutputFilePath(outputDir, className));
            // The class name is the JSON key, numbered if taken, with a "jx_" prefix, so every
            // generated class shares that prefix.
            sw.WriteLine(string.Format("public class jx_{0}", className));
            sw.WriteLine("{");

            // Write the object's properties.
            foreach(JProperty jProp in jObj.Properties())
                AddProperty(outputDir, sw, jProp);

            sw.WriteLine("}"); // End class
            sw.Flush();
            sw.Close();

            return string.Format("jx_{0}", className);
        }

        /// <summary>
        /// Throws InvalidDataException when a JSON key such as one containing "..\" would place the
        /// file outside outputDir, so keys cannot write elsewhere on disk.
        /// </summary>
        private static string GetOutputFilePath(string outputDir, string className)
        {
            // Resolve the source code file path and make sure it stays within the output directory.
            string filePath = Path.GetFullPath(Path.Combine(outputDir, string.Format("jx_{0}.cs", className)));
            // The trailing separator stops a sibling like "out2" from passing a prefix check
            // against "out".
            string baseDir = Path.GetFullPath(outputDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if(!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(string.Format("Class name '{0}' does not map to a file inside the output directory.", className));
            return filePath;
        }

        /// <summary>
        /// The nested object goes to its own file while this writer stays open; a key already
        /// taken by another class gets a number, so no class file is reopened or overwritten.
        /// </summary>
        private void AddProperty(string outputDir, StreamWriter sw, JProperty jProp)
        {
            // Write an object's property.
            string jsonType = string.Empty;
            string className = jProp.Name;
            if(jProp.Value.Type == JTokenType.Object || jProp.Value.Type == JTokenType.Array)
                for(int i = 2; !_classNames.Add(className); i++)
                    className = jProp.Name + i;

            // JObject - Recursively write the sub-object.
            if(jProp.Value.Type == JTokenType.Object)
                jsonType = WriteObject(outputDir, className, (JObject)jProp.Value);
            // JArray - Scan the contents of the array to figure out what the array object contains.
            else if(jProp.Value.Type == JTokenType.Array)
            {
                // An empty array gives an empty type, which leads to the error comment below.
                jsonType = ResolveArray(outputDir, className, (JArray)jProp.Value);
                if(!jsonType.Equals(string.Empty))
                    jsonType += "[]"; // Add the array suffix in case an object was extracted.
            }
            // All other types.
            else if(_typeMap.ContainsKey(jProp.Value.Type))
                jsonType = _typeMap[jProp.Value.Type];

            string prop = string.Empty;
            if(!jsonType.Equals(string.Empty))
                prop = string.Format("public {0} jx_{1}", jsonType, jProp.Name);
            else
                prop = string.Format("// ExtractError: Type '{0}' for object '{1}' was not found.", jProp.Value.Type, jProp.Name);
            // This is also appended to the error comment, where it is harmless because it sits on
            // the same comment line.
            prop += " { get; set; }";

            sw.WriteLine(prop);
        }

        /// <summary>
        /// The last element wins: for [1, "a"] the result is "string". Every object element is
        /// written to the same jx_name.cs file, so only the last object's structure remains.
        /// </summary>
        private string ResolveArray(string outputDir, string name, JArray jArr)
        {
            string type = string.Empty;

            // Iterate through the array's content to figure out what it holds.
            foreach(JToken jToken in jArr)
            {
                // JObject - Recursively write the sub-object.
                if(jToken.Type == JTokenType.Object)
                    type = WriteObject(outputDir, name, (JObject)jToken);
                // JArray - Resolve the inner array and fill in the array pattern with its type.
                else if(jToken.Type == JTokenType.Array)
                {
                    string innerType = ResolveArray(outputDir, name, (JArray)jToken);
                    if(!innerType.Equals(string.Empty))
                        type = string.Format(_typeMap[JTokenType.Array], innerType);
                }
                // All other types.
                else if(_typeMap.ContainsKey(jToken.Type))
                    type = _typeMap[jToken.Type];
            }

            // Primitive types come from the map without a suffix, and the caller adds "[]" either
            // way.
            return type;
        }

        #endregion
    }
}
