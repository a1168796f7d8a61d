/*
 * Provides a Bolt visual-scripting unit that writes named values into a text file of tagged
 * records and reads them back onto output ports. Save (Enter) works out a file path and builds
 * each record through BuildJson or SerializeList. It then replaces an existing record, adds the
 * record inside an existing group block, or writes a whole new group block collected in the shared
 * nodeStringBuild buffer. Load (Loading) works out the path the same way and splits the file text
 * on '#'. It finds the token equal to the group name, an underscore and the key, then parses the
 * tokens that follow by type code. The records look like JSON but are read only through this token
 * scheme, so the writer and reader layouts must change together.
 */
using Bolt;
using Ludiq;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TaltaRa {

    /// <summary>
    /// Saves and loads various typed argument values based on their connections.
    /// </summary>
    [UnitCategory("Belrerel")]
    [UnitTitle("SyreLix")]
    [UnitOrder(-1)]
    [TypeIcon(typeof(GetSavedVariable))]
    [UnitSurtitle("Save/Load")]
    public class SyreLix : Unit
    {
        /// <summary>
        /// Static text returned by GetBelrerelJsonVersion; the instance field below holds the same
        /// literal for GetBelrerelJsonVersions.
        /// </summary>
        private static readonly string _ver = "1.0.1";

        private readonly string _vers = "1.0.1";

        /// <summary>
        /// Persistence
        /// </summary>
        #region V1.03

        [DoNotSerialize]
        public ValueInput path { get; set; }

        /// <summary>
        /// When true, both Loading and Enter place the file under Application.persistentDataPath
        /// and keep only the file name of a rooted path. When false, a relative path goes under the
        /// Assets data folder.
        /// </summary>
        [DoNotSerialize]
        public ValueInput isPersistent { get; set; }
        #endregion

        /// <summary>
        /// Structured Loading or Saving
        /// </summary>
        #region V1.05

        [DoNotSerialize]
        public List<ValueInput> theNames { get; protected set; }

        /// <summary>
        /// Group name for records. Null or empty becomes "Default", and each record tag is this
        /// group name, an underscore and the field's name; for example, group "Player" and name
        /// "hp" give the tag Player_hp.
        /// </summary>
        [DoNotSerialize]
        public ValueInput nodeName { get; set; }

        #endregion

        /// <summary>
        /// Optimize the multi-layer saving structured file
        /// </summary>
        #region V1.6
        private StringBuilder nodeStringBuild;

        /// <summary>
        /// Set by Enter to whether Node Name was given; Enter reads it only to substitute "Default"
        /// for an empty group name.
        /// </summary>
        private bool isNodeName;

        #endregion

        /// <summary>
        /// count of arguments
        /// </summary>
        #region V1.07

        [DoNotSerialize]
        [UnitHeaderInspectable("Fields")]
        [Inspectable]
        public int fieldCount
        {
            // A stored count of 0, the default for a new unit, still shows one field.
            get => Mathf.Max(1, _argumentCount);
            // Values are clamped to the range 1 to ArgumentLimit(). With the base limit of 1,
            // every assignment stores 1.
            set => _argumentCount = Mathf.Clamp(value, 1, ArgumentLimit());
        }

        /// <summary>
        /// Serialized under the key fieldCount, while the public property of that name is marked
        /// DoNotSerialize.
        /// </summary>
        [SerializeAs("fieldCount")]
        private int _argumentCount;

        /// <summary>
        /// Value inputs to save. Index i pairs with theNames[i] and, on load, with argumentsOut[i].
        /// </summary>
        [DoNotSerialize]
        public List<ValueInput> arguments { get; protected set; }
        /// <summary>
        /// Save control input, handled by Enter.
        /// </summary>
        [DoNotSerialize]
        public ControlInput enter { get; private set; }
        [DoNotSerialize]
        public ControlOutput saved { get; private set; }

        /// <summary>
        /// Load control input, handled by Loading.
        /// </summary>
        [DoNotSerialize]
        public ControlInput Load { get; private set; }

        [DoNotSerialize]
        public ControlOutput exit { get; private set; }

        /// <summary>
        /// Loaded values. Loading sets an output only when its record is found and its type code is
        /// one it handles.
        /// </summary>
        [DoNotSerialize]
        public List<ValueOutput> argumentsOut { get; protected set; }
        #endregion

        /// <summary>
        /// Bolt calls this to build the ports, so a change to fieldCount rebuilds the Name, Value
        /// input and Value output ports. Each index i gets inputs "Name"+i and "Value"+i and an
        /// output "Value"+i.
        /// </summary>
        protected override void Definition()
        {
            // Defaults to false, so an unconnected flag saves under the Assets data folder.
            isPersistent = ValueInput("isPersistent", false);
            enter = ControlInput("Save",Enter); 
            Load = ControlInput("Load",Loading);
            saved = ControlOutput("Saved");
            exit = ControlOutput("Loaded");
            // A null path falls back to BelrerelJson.json in the chosen folder.
            path = ValueInput<string>("path",null);
            nodeName = ValueInput<string>("Node Name",null);
            arguments = new List<ValueInput>();
            theNames = new List<ValueInput>();
            argumentsOut = new List<ValueOutput>();

            // The Min is a second guard, because fieldCount is already clamped to ArgumentLimit().
            for (int i = 0; i < Math.Min(fieldCount, ArgumentLimit()); i++)
            {
                // With the empty default, the record tag ends in an underscore, for example
                // Default_.
                var name = ValueInput<string>("Name" + i, "");

                theNames.Add(name);

                var argument = ValueInput<object>("Value" + i);

                arguments.Add(argument);

                var argumentOut = ValueOutput<object>("Value" + i);

                argumentsOut.Add(argumentOut);
            }
            
            // Succession declares which output each input can trigger: Load leads to Loaded and
            // Save leads to Saved.
            Succession(Load, exit);
            Succession(enter, saved);
        }

        #region block Some Methods

        /// <summary>
        /// Reads the file once. For each Name port, it scans the odd-index '#' tokens for the
        /// record tag, and the first match decides that output and stops the scan. For example,
        /// &lt;Default_hp&gt;{"name":#Default_hp#","type":#1#,"value":{#5#}}&lt;/Default_hp&gt;
        /// splits so that index a holds Default_hp, a+2 holds 1 and a+4 holds 5, giving the int 5.
        /// </summary>
        public ControlOutput Loading(Flow flow)
        {
            string pt = flow.GetValue<string>(path);
            bool p_isChecked = flow.GetValue<bool>(isPersistent);
            string nn = flow.GetValue<string>(nodeName);

            // Matches Enter's substitution, so both sides build the same record tag.
            if (String.IsNullOrEmpty(nn))
                nn = "Default";

            // Any extension other than .json gets .json appended, so "save.txt" becomes
            // "save.txt.json". The comparison ignores case, so "A.JSON" is kept as it is.
            if (!String.IsNullOrEmpty(pt) &&
            !System.IO.Path.GetExtension(pt).ToLower().Equals(".json"))
                pt += ".json";

            // Without the persistent flag, a relative path goes under
            // Assets/Belrerel/BelrerelJson/DefaultSave/. For example, "slot1" becomes
            // ".../DefaultSave/slot1.json".
            if (!System.IO.Path.IsPathRooted(pt) && !p_isChecked && !String.IsNullOrEmpty(pt))
            {
                pt = Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave/" + pt;
            }

            // With no path and no persistent flag, the default file in DefaultSave is used.
            if (String.IsNullOrEmpty(pt) && !p_isChecked)
            {
                pt = Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave/" + "BelrerelJson.json";

            }

            // Persistent resolution: "C:/x/save.json" becomes persistentDataPath/save.json, "save"
            // becomes persistentDataPath/save.json, and an empty path becomes
            // persistentDataPath/BelrerelJson.json.
            if (p_isChecked == true)
            {

                if (System.IO.Path.IsPathRooted(pt))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    pt = System.IO.Path.GetFileName(pt);
                    pt = Application.persistentDataPath + "/" + pt;
                }

                // After the branch above, pt is already rooted, so this only prefixes a relative
                // input and never prefixes twice.
                if (!System.IO.Path.IsPathRooted(pt) && !String.IsNullOrEmpty(pt))
                {
                    pt = Application.persistentDataPath + "/" + pt;
                }

                if (String.IsNullOrEmpty(pt))
                    pt = Application.persistentDataPath + "/" + "BelrerelJson.json";

            }

            string jsonString = string.Empty;

            // A missing file leaves jsonString empty, so no output is set.
            if (System.IO.File.Exists(pt))
            {
                jsonString = System.IO.File.ReadAllText(pt);
            }

            int i = 0;
            foreach (var name in theNames)
            {

                var key = flow.GetValue<object>(name);
                if (jsonString.Length > 0)
                {
                    // Text between '#' pairs lands at odd indices as long as no stored value
                    // itself contains '#'.
                    var jsonArray = jsonString.Split('#');
                    
                    // Stepping by 2 visits only the odd tokens, which hold names, type codes and
                    // values alike. A match needs exact string equality.
                    for (int a = 1; a < jsonArray.Length; a += 2)
                    {
                        // The Name port is read as object, hence ToString. For example, group
                        // Default and key "hp" give Default_hp.
                        string recordName = nn + "_" + key.ToString();
                        if (jsonArray[a].Equals(recordName))
                        {

                            // The token at a+2 is the record's type code: 0 string, 1 int, 2
                            // Vector2, 3 Vector3, 4 float, 5 double, 6 bool, 8 list, 10 prefab.
                            // Any other code leaves the output unset.
                            if (int.Parse(jsonArray[a + 2]) == 0)
                            {
                                // Strings are written inside quotes within the '#' markers, so the
                                // outer quotes are stripped here.
                                string values0 = jsonArray[a + 4];
                                values0 = values0.Substring(1, values0.Length - 2);
                                flow.SetValue(argumentsOut[i], values0);
                            }

                            if (int.Parse(jsonArray[a + 2]) == 1)
                            {
                                flow.SetValue(argumentsOut[i], int.Parse(jsonArray[a + 4]));
                            }

                            if (int.Parse(jsonArray[a + 2]) == 2)
                            {
                                // The x and y tokens are two apart, because the text ,"y": sits
                                // between them.
                                Vector2 vector2 = new Vector2(float.Parse(jsonArray[a + 4]), float.Parse(jsonArray[a + 6]));
                                flow.SetValue(argumentsOut[i], vector2);
                            }

                            if (int.Parse(jsonArray[a + 2]) == 3)
                            {
                                Vector3 vector3 = new Vector3(float.Parse(jsonArray[a + 4]), float.Parse(jsonArray[a + 6]), float.Parse(jsonArray[a + 8]));
                                flow.SetValue(argumentsOut[i], vector3);
                            }


                            if (int.Parse(jsonArray[a + 2]) == 4)
                            {
                                flow.SetValue(argumentsOut[i], float.Parse(jsonArray[a + 4]));
                            }

                            if (int.Parse(jsonArray[a + 2]) == 5)
                            {
                                flow.SetValue(argumentsOut[i], Double.Parse(jsonArray[a + 4]));
                            }

                            if (int.Parse(jsonArray[a + 2]) == 6)
                            {
                                flow.SetValue(argumentsOut[i], Boolean.Parse(jsonArray[a + 4]));
                            }

                            // A prefab is stored by name and resolved as list items are, below.
                            if (int.Parse(jsonArray[a + 2]) == 10)
                            {
                                // The quotes around the stored object name are removed.
                                // Resources.Load then needs a GameObject asset of that name in a
                                // Resources folder.
                                string prefabName = jsonArray[a + 4].Replace("\"", "");
                                // A missing asset only logs a message and leaves the output unset.
                                if (Resources.Load(prefabName, typeof(GameObject)))
                                {
                                    flow.SetValue(argumentsOut[i], Resources.Load(prefabName, typeof(GameObject)));
                                }
                                else
                                {
                                    Debug.Log("Missing Prefab in Resources Folder");
                                }
                            }

                            if (int.Parse(jsonArray[a + 2]) == 8)
                            {
                                ArrayList array = new ArrayList();
                                // For lists, a+4 holds the element count. Each element's type and
                                // value then follow, starting at a+6 and a+8, with a stride of
                                // four tokens per element plus the extra vector tokens before it.
                                int count = int.Parse(jsonArray[a + 4]);
                                // extra counts the tokens added by earlier vector elements. For
                                // example, in the list [Vector2(1,2), 7] the first type is at a+6,
                                // x at a+8 and y at a+10. extra then becomes 2, so the int's type
                                // is at a+6+4+2 = a+12 and its value at a+14.
                                int extra = 0;

                                for (int x = 0; x < count; x++)
                                {
                                    // The stride of 4 matches a single-value element, which is a
                                    // type token, a separator, a value token and a separator. A
                                    // Vector2 adds two more tokens and a Vector3 four.
                                    string dataType = jsonArray[a + 6 + x * 4 + extra];
                                    string dataStr = jsonArray[a + 8 + x * 4 + extra];

                                    if (int.Parse(dataType) == 0)
                                    {
                                        // Strips the surrounding quotes, as for a single string
                                        // value.
                                        array.Add(dataStr.Substring(1, dataStr.Length - 2));
                                    }
                                    if (int.Parse(dataType) == 1)
                                    {
                                        array.Add(int.Parse(dataStr));
                                    }

                                    if (int.Parse(dataType) == 2)
                                    {
                                        // y is two tokens after x.
                                        var dataStrY= jsonArray[a + 10 + x * 4 + extra];
                                        Vector2 vector2 = new Vector2(float.Parse(dataStr), float.Parse(dataStrY));
                                        array.Add(vector2);
                                        extra += 2;
                                    }
                                    if (int.Parse(dataType) == 3)
                                    {
                                       var dataStrY = jsonArray[a + 10 + x * 4 + extra];
                                        var dataStrZ = jsonArray[a + 12 + x * 4 + extra];
                                        Vector3 vector3 = new Vector3(float.Parse(dataStr), float.Parse(dataStrY), float.Parse(dataStrZ));
                                        array.Add(vector3);
                                        // A Vector3 element adds y and z, four extra tokens in
                                        // all.
                                        extra += 4;
                                    }

                                    if (int.Parse(dataType) == 4)
                                    {
                                        array.Add(float.Parse(dataStr));
                                    }

                                    if (int.Parse(dataType) == 5)
                                    {
                                        array.Add(Double.Parse(dataStr));
                                    }

                                    if (int.Parse(dataType) == 6)
                                    {
                                        array.Add(Boolean.Parse(dataStr));
                                    }

                                    // A prefab element is resolved by name, and a missing one is
                                    // skipped, so the list can end up shorter than count.
                                    if(int.Parse(dataType) == 10)
                                    {
                                        string prefabName = dataStr.Replace("\"", "");
                                        if (Resources.Load(prefabName, typeof(GameObject)))
                                        {
                                            array.Add(Resources.Load(prefabName, typeof(GameObject)));
                                        }
                                        else
                                        {
                                            Debug.Log("Missing Prefab in Resources Folder");
                                        }
                                    }
                                }
                                // The ArrayList is set even when some elements were skipped.
                                flow.SetValue(argumentsOut[i], array);

                            }


                            // Only the first matching record is used for each key.
                            break;
                        }

                    }
                }
                // i advances with each Name port, so argumentsOut[i] lines up with theNames[i].
                i++;
            }
                  
            return exit;
        }

        /// <summary>
        /// Parses one value from a split token array, given a type code. Numeric and vector codes
        /// read from index i+8+2*x, and the vector codes read their next components two and four
        /// tokens further on. Code 0 returns the raw token at i+8 with no x offset, and any other
        /// code returns null.
        /// </summary>
        private object GetLoadType(int type, string[] str, int i,int x)
        {

            if (type == 0)
            {
                return str[i +8];
            }

            if (type == 1)
            {
                return int.Parse(str[i + 8 + x*2]);
            }

            if (type == 2)
            {
                Vector2 vector2 = new Vector2(float.Parse(str[i + 8 + x*2]), float.Parse(str[i + 10 + x*2]));
                return vector2;
            }

            if (type == 3)
            {
                Vector3 vector3 = new Vector3(float.Parse(str[i + 8 + x*2]), float.Parse(str[i + 10 + x*2]), float.Parse(str[i + 12 + x*2]));
                return vector3;
            }

            if (type == 4)
            {
                return float.Parse(str[i + 8 + x*2]);
            }
            if (type == 5)
            {
                return Double.Parse(str[i + 8 + x*2]);
            }
            if (type == 6)
            {
                return Boolean.Parse(str[i + 8 + x*2]);
            }



            return null;
        }

        /// <summary>
        /// Writes every argument and then triggers Saved. Each record is built first, which also
        /// appends it to nodeStringBuild. If its tag is already in the file, it is replaced in
        /// place. If only its group exists, it is added at the end of the group's contents.
        /// Otherwise nothing is written for that argument, and the buffered group is written once
        /// at the end.
        /// </summary>
        public ControlOutput Enter(Flow flow)
        {
            // nodeStringBuild collects every record that BuildJson or SerializeList produces
            // during this call. It is written out only when the group block is missing.
            nodeStringBuild = new StringBuilder();

            string pt = flow.GetValue<string>(path);
            bool p_isChecked = flow.GetValue<bool>(isPersistent);
            string nn = flow.GetValue<string>(nodeName);

            // Recorded before the path work; only the group-name default below reads it.
            isNodeName = !String.IsNullOrEmpty(nn);

            // Path resolution repeats Loading step for step, so saving and loading with the same
            // inputs reach the same file. Any change here must be made there too.
            if (!String.IsNullOrEmpty(pt) && 
            !System.IO.Path.GetExtension(pt).ToLower().Equals(".json"))
                pt += ".json";

            if (!System.IO.Path.IsPathRooted(pt) && !p_isChecked && !String.IsNullOrEmpty(pt))
            {
                pt = Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave/" + pt;
            }

            if (String.IsNullOrEmpty(pt) && !p_isChecked)
            {
                pt = Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave/" + "BelrerelJson.json";

            }

            if (p_isChecked == true)
            {                
                
                if(System.IO.Path.IsPathRooted(pt))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    pt = System.IO.Path.GetFileName(pt);
                    pt = Application.persistentDataPath + "/" + pt;
                }

                if (!System.IO.Path.IsPathRooted(pt) && !String.IsNullOrEmpty(pt))
                {
                    pt = Application.persistentDataPath + "/" + pt;
                }

                if (String.IsNullOrEmpty(pt))
                    pt = Application.persistentDataPath + "/" + "BelrerelJson.json";

            } 

            string jsonString = string.Empty;



            // A missing file is treated as empty, which leads to the new-group path at the end.
            if (File.Exists(pt))
            {
                jsonString = File.ReadAllText(pt);
            }

            if (isNodeName == false)
            {
                nn = "Default";
            }
            // The name is escaped so that characters such as '.' or '[' match literally. The
            // opening tag is buffered only when the file has no such group, so a fresh file gets
            // <Default>, every record, then </Default>.
            if (!Regex.IsMatch(jsonString, "<" + Regex.Escape(nn) + ">"))
            {
                nodeStringBuild.Append("<" + nn + ">");
            }


            string output = string.Empty;


            int i = 0;
            foreach (var val in arguments)
            {
                // Values are read as object and routed by runtime type to a type code: string 0,
                // int 1, Vector2 2, Vector3 3, float 4, double 5, bool 6, list 8 and GameObject
                // 10.
                object values = flow.GetValue<object>(val);

                string nam = flow.GetValue<string>(theNames[i]);

                // This is the same tag that Loading searches for.
                string recordName = nn + "_" + nam;

                if (values is Vector2)
                {
                    output = BuildJson(values, pt, 2, recordName, nn);
                }
                if (values is Vector3)
                {
                    output = BuildJson(values, pt, 3, recordName, nn);   
                }
                if (values is string)
                {
                    output = BuildJson(values, pt, 0, recordName,nn);
                }
                // The value is cast to IList so that its Count can be written into the record
                // header.
                if (values is Array || values is IList || values is AotList || values is ArrayList)
                {
                    IList arrays = (IList)values;

                    output = SerializeList(arrays, arrays.Count, pt, 8, recordName, nn);
                }
                if (values is GameObject)
                {
                    output = BuildJson(values, pt, 10, recordName, nn);
                }
                if (values is bool)
                {
                    output = BuildJson(values, pt, 6, recordName, nn);
                }
                if (values is float)
                {
                    output = BuildJson(values, pt, 4, recordName, nn);
                }
                if (values is double)
                {
                    output = BuildJson(values, pt, 5, recordName, nn);
                }
                if (values is int)
                {
                    output = BuildJson(values, pt, 1, recordName, nn);
                }

                // The file is re-read before each replace, so that a record written for an earlier
                // argument in this same call is kept.
                if (Regex.IsMatch(jsonString, "<" + Regex.Escape(recordName) + ">"))
                {
                    
                    // Lazy matching with Singleline spans line breaks but stops at the nearest
                    // closing tag, so each occurrence of this record is replaced on its own.
                    string recordPattern = "<" + Regex.Escape(recordName) +">(.*?)</"+ Regex.Escape(recordName) + ">";
                    using (StreamReader sr = new StreamReader(pt, Encoding.UTF8))
                    {
                        jsonString = sr.ReadToEnd();
                    }

                    // A match evaluator is used instead of a replacement string, so a '$' in the
                    // output is not read as a group reference.
                    jsonString = Regex.Replace(jsonString, recordPattern, m => output, RegexOptions.Singleline);
                        File.WriteAllText(pt, jsonString);
                }else
                {
                    // The record is new but its group exists, so the group's inner text is kept
                    // and the record is added just before the closing group tag.
                    if(Regex.IsMatch(jsonString, "<" + Regex.Escape(nn) + ">"))
                    {
                        Regex groupRegex = new Regex("<" + Regex.Escape(nn) + ">(.*?)</" + Regex.Escape(nn) + ">", RegexOptions.Singleline);
                        
                        // Groups[1] of the first match is the group's inner text. It is taken from
                        // jsonString, which holds the text last read or written earlier in this
                        // call.
                        string matchedText = groupRegex.Match(jsonString).Groups[1].ToString();
                        string groupText = "<" + nn + ">" + matchedText + output + "</" + nn+ ">";
                            using (StreamReader sr = new StreamReader(pt, Encoding.UTF8))
                            {
                                jsonString = sr.ReadToEnd();
                            }

                            // The evaluator again inserts groupText literally. With one block per
                            // group in the file, this is a single replacement.
                            jsonString = groupRegex.Replace(jsonString, m => groupText);

                            File.WriteAllText(pt, jsonString);
                    }
                }

                i++;
            }



            // jsonString still lacks the group tag only when the file had no such group. In that
            // case neither branch above wrote anything, so the buffer is closed and written here;
            // otherwise the buffer is discarded.
            if (!Regex.IsMatch(jsonString, "<" + Regex.Escape(nn) + ">"))
            {
                nodeStringBuild.Append("</" + nn + ">");

                if (jsonString.Length > 0)
                {
                    // An existing file gets the new group appended after a newline, and its other
                    // groups stay as they were.
                    File.AppendAllText(pt, Environment.NewLine + nodeStringBuild.ToString());
                }
                else
                {
                    // An empty or missing file is created or overwritten with just this group.
                    File.WriteAllText(pt, nodeStringBuild.ToString());
                }

            }

            return saved;
        }

        /// <summary>
        /// Compares the digest stored in &lt;hashOfContents&gt; with a SHA-256 computed over the
        /// text after that block is removed. It returns true when they differ or when no block
        /// exists. It also writes the text before and after the removal into two files in the
        /// DefaultSave folder.
        /// </summary>
        private bool ContentsHashDiffers(string jsonString)
        {
            string jsonSplit = "";
            File.WriteAllText(Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave/" + "BelrerelHackTestBefore.json", jsonString);

            if (Regex.IsMatch(jsonString, "<hashOfContents>"))
            {
                string hashPattern = "<hashOfContents>(.*?)</hashOfContents>";
                jsonSplit = Regex.Replace(jsonString, hashPattern, string.Empty, RegexOptions.Singleline);
            }
            else
            {
                // A file with no stored hash counts as differing.
                return true;
            }


            Regex hashRegex = new Regex("<hashOfContents>(.*?)</hashOfContents>");

            // Groups[1] is the stored hex digest.
            string matchedText = hashRegex.Match(jsonString).Groups[1].ToString();

            File.WriteAllText(Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave/" + "BelrerelHackTest.json", jsonSplit);

            SHA256Managed sha256 = new SHA256Managed();
            string currentHashCode = string.Empty;
            // Each byte becomes two lowercase hex digits, for example 0x0A gives "0a", so the
            // 32-byte digest yields 64 characters.
            foreach (byte hashCode in sha256.ComputeHash(Encoding.UTF8.GetBytes(jsonSplit), 0, Encoding.UTF8.GetByteCount(jsonSplit)))
            {
                currentHashCode += hashCode.ToString("x2");
            }

            // This is a plain string comparison, so a stored digest must use the same lowercase
            // hex form.
            return matchedText != currentHashCode;

        }

        /// <summary>
        /// Hashes the text and wraps the lowercase hex digest in the tag that ContentsHashDiffers
        /// looks for.
        /// </summary>
        private string HashOfContentsTag(string jsonString)
        {
            SHA256Managed sha256 = new SHA256Managed();
            string currentHashCode = string.Empty;
            // Trim removes leading and trailing whitespace before hashing, so, for example, a
            // trailing newline does not change the digest.
            foreach (byte hashCode in sha256.ComputeHash(Encoding.UTF8.GetBytes(jsonString.Trim()), 0, Encoding.UTF8.GetByteCount(jsonString.Trim())))
            {
                currentHashCode += hashCode.ToString("x2");
            }

            return "<hashOfContents>" + currentHashCode + "</hashOfContents>";
        }

        /// <summary>
        /// Writes a list record with type 8 and its count, followed by each element. Elements are
        /// joined with ",/". Nested lists are inlined through SerializeNestedList.
        /// </summary>
        private string SerializeList(IEnumerable obj, int count, string path, int type, string name, string nodeNames)
        {

            string jsonString = string.Empty;

            if (File.Exists(path))
            {
                jsonString = File.ReadAllText(path);
            }

            // The header mirrors BuildJson's layout. Name and type sit between '#' pairs, so
            // Loading finds them at a and a+2, and the count at a+4.
            string head = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);

            string typeField = string.Format("\"type\":#{0}#,", type);

            string countField = string.Format("\"count\":#{0}#", count);


            StringBuilder sbd = new StringBuilder();
            // The '[' is written before the opening tag, so the whole text reads
            // [<name>{...}]</name>.
            sbd.Append("[");
            sbd.Append(head + typeField + countField);
            // Each element becomes "type":#code#,"value":... followed by ",/". The element codes
            // are the ones Loading reads inside a list.
            foreach (object item in obj)
            {


                if (item is string)
                {
                    sbd.Append(string.Format("{0},/", BuildQuotedItem(item, 0)));
                }

                if (item is int)
                {
                    sbd.Append(string.Format("{0},/", BuildPlainItem(item, 1)));
                }

                if (item is float)
                {
                    sbd.Append(string.Format("{0},/", BuildPlainItem(item, 4)));
                }

                if (item is Double)
                {
                    sbd.Append(string.Format("{0},/", BuildPlainItem(item, 5)));
                }

                if (item is Boolean)
                {
                    sbd.Append(string.Format("{0},/", BuildPlainItem(item, 6)));
                }

                if (item is Vector2)
                {
                    sbd.Append(string.Format("{0},/", BuildVector2Item(item, 2)));
                }
                if (item is Vector3)
                {
                    sbd.Append(string.Format("{0},/", BuildVector3Item(item, 3)));
                }

                // Nested arrays or lists are written inside brackets by SerializeNestedList, which
                // separates its elements with ',' rather than ",/".
                if (item is Array || item is IList)
                {

                    sbd.Append(string.Format("{0},/", SerializeNestedList((IEnumerable)item, path, type, name)));
                }

                if (item is GameObject)
                {
                    GameObject go = (GameObject)item;
                    // Only the GameObject's name is stored, under code 10, so Loading must find it
                    // again through Resources.
                    sbd.Append(string.Format("{0},/", BuildQuotedItem(go.name, 10)));
                }
            }

            // These two removals strip three characters from the end. For a last element ending in
            // "}},/", the result ends in "}". An empty list has no element to strip.
            if (count > 0)
            {
                sbd.Remove(sbd.Length - 1, 1);
                sbd.Remove(sbd.Length - 2, 2);
            }
            sbd.Append("]");

            sbd.Append("</" + name +">");

            string text = sbd.ToString();

            if (jsonString.Length > 0)
            {
                // Appending to nodeStringBuild lets Enter write the record as part of a new group.
                // The returned text serves for in-place replacement or for adding the record to an
                // existing group.
                nodeStringBuild.Append(sbd.ToString());
                return text;
            }
            else
            {

                nodeStringBuild.Append(sbd.ToString());
                return text;
            }
        }

        /// <summary>
        /// Builds "[e1,e2,...]" for an inner collection with the same element builders, recursing
        /// for deeper collections. GameObject elements are not written here.
        /// </summary>
        private string SerializeNestedList(IEnumerable obj, string path, int type, string name)
        {

            StringBuilder sbd = new StringBuilder();
            sbd.Append("[");

            foreach (object item in obj)
            {

                if (item is string)
                {
                    sbd.Append(string.Format("{0},", BuildQuotedItem(item, 0)));
                }

                if (item is int)
                {
                    sbd.Append(string.Format("{0},", BuildPlainItem(item, 1)));
                }

                if (item is float)
                {
                    sbd.Append(string.Format("{0},", BuildPlainItem(item, 4)));
                }

                if (item is Double)
                {
                    sbd.Append(string.Format("{0},", BuildPlainItem(item, 5)));
                }

                if (item is Boolean)
                {

                    sbd.Append(string.Format("{0},", BuildPlainItem(item, 6)));
                }

                if (item is Vector2)
                {
                    sbd.Append(string.Format("{0},", BuildVector2Item(item, 2)));
                }

                if (item is Vector3)
                {
                    sbd.Append(string.Format("{0},", BuildVector3Item(item, 3)));
                }

                if (item is Array || item is IList)
                {
                    sbd.Append(string.Format("{0},", SerializeNestedList((IEnumerable)item, path, type, name)));
                }
            }


            // Drops the trailing ',' left by the last element before the closing bracket.
            sbd.Remove(sbd.Length - 1, 1);
            sbd.Append("]");

            return sbd.ToString();

        }


        /// <summary>
        /// Returns a new, empty AotList on each call.
        /// </summary>
        public IList Create(Flow flow)
        {
            return new AotList();
        }

        /// <summary>
        /// Upper bound for fieldCount and for the number of port sets Definition creates.
        /// Subclasses can override it to allow more fields.
        /// </summary>
        protected virtual int ArgumentLimit()
        {
            return 1;
        }
        /// <summary>
        /// Builds a list element with its value in quotes; for example, "hi" with code 0 gives
        /// "type":#0#,"value":#"hi"#}}. The cast needs a string, which is why SerializeList passes
        /// go.name for a GameObject.
        /// </summary>
        private string BuildQuotedItem(object obj,int type =0)
        {
            string values0 = (string)obj;
            string text = string.Format("\"type\":#{0}#,", type) + 
                "\"value\":" + string.Format("#\"{0}\"#", values0) + "}" + "}";

            return text;
        }
        /// <summary>
        /// Builds an element from obj.ToString() inside braces; for example, int 5 gives
        /// "type":#1#,"value":{#5#}}. A bool writes True or False, which Boolean.Parse in Loading
        /// reads back.
        /// </summary>
        private string BuildPlainItem(object obj, int type)
        {
            string text = string.Format("\"type\":#{0}#,", type) +
                "\"value\":{" + string.Format("#{0}#", obj.ToString()) + "}" + "}";
            return text;

        }
        /// <summary>
        /// Writes x and y as separate '#' tokens two apart, which matches the list loader's +2
        /// offset.
        /// </summary>
        private string BuildVector2Item(object obj, int type=2)
        {
            Vector2 v = (Vector2)obj;
            string text = string.Format("\"type\":#{0}#,", type) + 
                "\"value\":{"+ "\"x\":" + string.Format("#{0}#,\"y\":#{1}#", v.x, v.y) + "}"+ "}";

            return text;
        }
        /// <summary>
        /// Writes x, y and z as '#' tokens two apart, which matches the list loader's +2 and +4
        /// offsets.
        /// </summary>
        private string BuildVector3Item(object obj, int type=3)
        {
            Vector3 v = (Vector3)obj;
            string text = string.Format("\"type\":#{0}#,", type) + 
                "\"value\":{" + "\"x\":" + string.Format("#{0}#,\"y\":#{1}#,\"z\":#{2}#", v.x, v.y, v.z) +"}"+ "}";

            return text;
        }

        /// <summary>
        /// Static access to the version text, usable without a unit instance.
        /// </summary>
        public static string GetBelrerelJsonVersion()
        {
            return _ver;
        }

        public string GetBelrerelJsonVersions()
        {
            return _vers;
        }

        /// <summary>
        /// Builds the tagged record for a single value and also appends it to nodeStringBuild. The
        /// type code picks the value layout. For example, Vector2(1,2) named Default_pos gives
        /// &lt;Default_pos&gt;{"name":#Default_pos#","type":#2#,"value":{"x":#1#,"y":#2#}}&lt;/Default_pos&gt;.
        /// </summary>
        private string BuildJson(object obj, string path,int type,string name,string nodeNames)
        {
            string json = string.Empty;

            string jsonString = string.Empty;
            if (File.Exists(path))
            {
                jsonString = File.ReadAllText(path);
            }

                if (type == 10)
                {
                    // Only the object's name is stored, quoted like a string.
                    GameObject go = (GameObject)obj;

                string output1 = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name) +
                string.Format("\"type\":#{0}#,", type) + "\"value\":" + string.Format("#\"{0}\"#", go.name) + "}" + "}</"+name+">";
                json = output1;

                    if (jsonString.Length > 0)
                    {
                        nodeStringBuild.Append(output1);
                    }
                    else
                    {
                    nodeStringBuild.Append(output1);
                }
                }

                if (type == 0)
                {
                    string str = (string)obj;

                string output1 = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name) +
                string.Format("\"type\":#{0}#,", type) + "\"value\":" + string.Format("#\"{0}\"#", str) + "}" + "}</" + name + ">";
                json = output1;
                    if (jsonString.Length > 0)
                    {
                        nodeStringBuild.Append(output1);
                    }
                    else
                    {
                        nodeStringBuild.Append(output1);
                    }
                }

                // int, float, double and bool share one layout: the value's ToString inside
                // braces.
                if (type == 1 || type == 4 || type ==5 || type == 6)
                    {
                        string str = obj.ToString();

                    string output4 =  "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name) +
                    string.Format("\"type\":#{0}#,", type) +
                    "\"value\":{" + string.Format("#{0}#", str) + "}" + "}</" + name + ">";
                    json = output4;
                        if (jsonString.Length > 0)
                        {
                            nodeStringBuild.Append(output4);
                        }
                        else
                        {
                            nodeStringBuild.Append(output4);
                        }
                    }


                    if (type == 2)
                    {

                        Vector2 v = (Vector2)obj;

                        string output2 = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name) +
                        string.Format("\"type\":#{0}#,", type) +
                        "\"value\":{" + "\"x\":" + string.Format("#{0}#,\"y\":#{1}#", v.x, v.y) + "}" + "}</" + name + ">";
                        json = output2;
                        if (jsonString.Length > 0)
                        {
                            nodeStringBuild.Append(output2);
                        }
                        else
                        {
                            nodeStringBuild.Append(output2);
                        }
                    }

                    if (type == 3)
                    {

                        Vector3 v = (Vector3)obj;

                        string output3 = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name) +
                        string.Format("\"type\":#{0}#,", type) +
                        "\"value\":{" + "\"x\":" + string.Format("#{0}#,\"y\":#{1}#,\"z\":#{2}#", v.x, v.y, v.z) + "}" + "}</" + name + ">";
                        json = output3;
                        if (jsonString.Length > 0)
                        {
                            nodeStringBuild.Append(output3);
                        }
                        else
                        {
                            nodeStringBuild.Append(output3);
                        }



                    }



            // This stays empty when the type code matched none of the branches above.
            return json;


        }

        #endregion

    }
}
