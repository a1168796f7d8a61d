/*
 * Tests SyreLix by driving it the way a host graph would: a helper builds a fresh unit, calls
 * Define, hands values to its inputs in a Flow, triggers a control input, and checks which control
 * output comes back. The constructor points Application's static paths at a new temporary tree,
 * and Dispose deletes that tree. Each test therefore starts with empty save folders. Save and Load
 * default to path "save" and node "G", so one test's saves and loads meet in one file and one
 * group.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Bolt;
using Ludiq;
using TaltaRa;
using UnityEngine;
using Xunit;

// Application's paths are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaltaRa.Tests
{
    public class SyreLixTests : IDisposable
    {
        /// <summary>
        /// A Guid in the folder name gives each test instance its own tree under the temp folder,
        /// and every file the tests write lands beneath it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "syrelix-" + Guid.NewGuid());

        /// <summary>
        /// The trailing slash lets tests append "save.json" directly to get the file that a bare,
        /// non-persistent path resolves to.
        /// </summary>
        private string DefaultSave => Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave/";

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; DefaultSave is
        /// created after dataPath is set because it is derived from it.
        /// </summary>
        public SyreLixTests()
        {
            Application.dataPath = Path.Combine(root, "Assets");
            Application.persistentDataPath = Path.Combine(root, "Persistent");
            Directory.CreateDirectory(DefaultSave);
            Directory.CreateDirectory(Application.persistentDataPath);
        }

        public void Dispose()
        {
            // The recursive delete removes the folders as well as every file the test wrote.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Raises the limit to 3 so a test can see that fieldCount 3 yields three name and three
        /// value ports.
        /// </summary>
        private class WideSyreLix : SyreLix
        {
            protected override int ArgumentLimit()
            {
                return 3;
            }
        }

        /// <summary>
        /// Only slot 0 of the names and values is filled; Assert.Same checks that the control input
        /// leads to the expected output object, and the flow is returned so callers can read
        /// outputs.
        /// </summary>
        private static Flow Run(SyreLix unit, ControlInput port, ControlOutput expected, string name, object value, string path, string node, bool persistent)
        {
            var flow = new Flow();
            flow.SetValue(unit.path, path);
            flow.SetValue(unit.nodeName, node);
            flow.SetValue(unit.isPersistent, persistent);
            flow.SetValue(unit.theNames[0], name);
            flow.SetValue(unit.arguments[0], value);
            Assert.Same(expected, flow.Invoke(port));
            return flow;
        }

        private static void Save(string name, object value, string path = "save", string node = "G", bool persistent = false)
        {
            // A fresh unit per call means only the file carries state between saves.
            var unit = new SyreLix();
            unit.Define();
            Run(unit, unit.enter, unit.saved, name, value, path, node, persistent);
        }

        private static object Load(string name, string path = "save", string node = "G", bool persistent = false)
        {
            var unit = new SyreLix();
            unit.Define();
            Flow flow = Run(unit, unit.Load, unit.exit, name, null, path, node, persistent);
            // Flow.GetValue gives null for an unset output, which is how a failed load shows up.
            return flow.GetValue(unit.argumentsOut[0]);
        }

        [Fact]
        public void PortsFollowFieldCountWithinArgumentLimit()
        {
            var unit = new SyreLix();
            // With the base limit, 5 is brought down to 1 by Define; setting 0 afterwards still
            // reads back 1.
            unit.fieldCount = 5;
            unit.Define();
            Assert.Equal(1, unit.fieldCount);
            Assert.Equal(new[] { "Save", "Load" }, unit.controlInputs.Select(p => p.key));
            Assert.Equal(new[] { "Saved", "Loaded" }, unit.controlOutputs.Select(p => p.key));
            Assert.Equal(new[] { "isPersistent", "path", "Node Name", "Name0", "Value0" }, unit.valueInputs.Select(p => p.key));
            Assert.Equal(false, unit.valueInputs[0].defaultValue);
            Assert.Equal("", unit.theNames[0].defaultValue);
            Assert.Equal(new[] { "Value0" }, unit.valueOutputs.Select(p => p.key));
            Assert.Equal(new[] { ("Load", "Loaded"), ("Save", "Saved") }, unit.successions.Select(s => (s.source.key, s.destination.key)));

            unit.fieldCount = 0;
            Assert.Equal(1, unit.fieldCount);

            var wide = new WideSyreLix { fieldCount = 3 };
            wide.Define();
            Assert.Equal(new[] { "Name0", "Name1", "Name2" }, wide.theNames.Select(p => p.key));
            Assert.Equal(new[] { "Value0", "Value1", "Value2" }, wide.valueOutputs.Select(p => p.key));
        }

        [Fact]
        public void SaveWritesTypedRecordInDefaultGroup()
        {
            // An empty node name writes into the "Default" group, and the load with a null node
            // finds the same record.
            Save("greeting", "hi", node: "");

            Assert.Equal("<Default><Default_greeting>{\"name\":#Default_greeting#\",\"type\":#0#,\"value\":#\"hi\"#}}</Default_greeting></Default>",
                File.ReadAllText(DefaultSave + "save.json"));
            Assert.Equal("hi", Load("greeting", node: null));
        }

        [Fact]
        public void LoadSetsOutputFromFile()
        {
            Save("score", 7);

            Assert.Equal(7, Load("score"));
        }

        /// <summary>
        /// Each row gives a path, the persistent flag and the one file expected; for example
        /// "slot.txt" gains ".json", a persistent full path keeps only its file name, and an empty
        /// or null path gives BelrerelJson.json.
        /// </summary>
        [Theory]
        [InlineData("slot.txt", false, "Assets/Belrerel/BelrerelJson/DefaultSave/slot.txt.json")]
        [InlineData("", false, "Assets/Belrerel/BelrerelJson/DefaultSave/BelrerelJson.json")]
        [InlineData("ROOT/elsewhere/a.json", false, "elsewhere/a.json")]
        [InlineData("ROOT/elsewhere/a", true, "Persistent/a.json")]
        [InlineData("slot", true, "Persistent/slot.json")]
        [InlineData(null, true, "Persistent/BelrerelJson.json")]
        public void SaveAndLoadResolveTheSameFile(string path, bool persistent, string expected)
        {
            // Inline data must be constant, so the per-instance root is substituted here.
            path = path?.Replace("ROOT", root);
            // The folder must exist beforehand for the row that saves outside the project.
            Directory.CreateDirectory(Path.Combine(root, "elsewhere"));

            Save("k", "v", path, persistent: persistent);

            Assert.Equal(new[] { Path.Combine(root, expected) }, Directory.GetFiles(root, "*.json", SearchOption.AllDirectories));
            Assert.Equal("v", Load("k", path, persistent: persistent));
        }

        [Fact]
        public void VersionsAgree()
        {
            Assert.Equal("1.0.1", SyreLix.GetBelrerelJsonVersion());
            Assert.Equal("1.0.1", new SyreLix().GetBelrerelJsonVersions());
        }

        [Fact]
        public void CreatedListSavesAndLoadsEmpty()
        {
            // Create returns an empty AotList; saving "after" next checks that a count-0 record
            // doesn't disturb the record that follows it.
            var unit = new SyreLix();
            IList list = unit.Create(new Flow());
            Assert.IsType<AotList>(list);
            Assert.Empty(list);

            Save("bag", list);
            Save("after", 1);

            Assert.Contains("\"type\":#8#,\"count\":#0#", File.ReadAllText(DefaultSave + "save.json"));
            Assert.Empty((IList)Load("bag"));
            Assert.Equal(1, Load("after"));
        }

        /// <summary>
        /// Covers string, int, float, double, bool, Vector2 and Vector3; each is saved alone and as
        /// a two-element list.
        /// </summary>
        public static TheoryData<object> Values => new TheoryData<object>
        {
            "text", -3, 1.25f, 2.5e-7, true, new Vector2(1.5f, -2f), new Vector3(0.5f, 3f, -4.25f),
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void EachTypeRoundTrips(object value)
        {
            Save("v", value);
            Save("list", new object[] { value, value });

            Assert.Equal(value, Load("v"));
            Assert.Equal(new[] { value, value }, ((IList)Load("list")).Cast<object>());
        }

        [Fact]
        public void SavingAgainReplacesOnlyThatRecord()
        {
            // Re-saving "a" must leave one <G_a> element holding 3, and one <G> group overall; the
            // parentheses in names, a newline, and quotes in values must all survive.
            Save("a", 1);
            Save("b", "two\nlines");
            Save("a", 3);
            Save("c(1)", "x");
            Save("c(1)", "\"quoted\"");

            string text = File.ReadAllText(DefaultSave + "save.json");
            Assert.Single(text.Split("<G_a>").Skip(1));
            Assert.Single(text.Split("<G_c(1)>").Skip(1));
            Assert.Single(text.Split("<G>").Skip(1));
            Assert.Equal(3, Load("a"));
            Assert.Equal("two\nlines", Load("b"));
            Assert.Equal("\"quoted\"", Load("c(1)"));
        }

        [Fact]
        public void NewGroupGoesOnANewLine()
        {
            // Two groups give two lines, and "Second(1)" checks parentheses in a node name.
            Save("a", 1, node: "First");
            Save("a", 2, node: "Second(1)");
            Save("b", 3, node: "Second(1)");

            Assert.Equal(2, File.ReadAllLines(DefaultSave + "save.json").Length);
            Assert.Equal(1, Load("a", node: "First"));
            Assert.Equal(2, Load("a", node: "Second(1)"));
            Assert.Equal(3, Load("b", node: "Second(1)"));
        }

        [Fact]
        public void MissingFileOrNameLeavesOutputUnset()
        {
            // Missing file, unknown name and unknown node all leave the output null.
            Assert.Null(Load("a"));

            Save("a", 1);

            Assert.Null(Load("b"));
            Assert.Null(Load("a", node: "Other"));
        }

        [Fact]
        public void GameObjectsAndNestedListsAreSavedByName()
        {
            // A GameObject is stored as type 10 with its name, and the int array inside the list
            // is written as a nested list.
            Save("hero", new GameObject("Knight"));
            Save("bag", new ArrayList { new GameObject("Crate"), new[] { 2 } });

            string text = File.ReadAllText(DefaultSave + "save.json");
            Assert.Contains("\"type\":#10#,\"value\":#\"Knight\"#", text);
            Assert.Contains("\"type\":#10#,\"value\":#\"Crate\"#}},/[\"type\":#1#,\"value\":{#2#}}]", text);
        }

        [Fact]
        public void PrefabsLoadThroughResourcesOrAreSkipped()
        {
            // Only Crate has a prefab in a Resources folder; Gone has none, so it is dropped from
            // the loaded list while 4 stays.
            Directory.CreateDirectory(Application.dataPath + "/Prefabs/Resources");
            File.WriteAllText(Application.dataPath + "/Prefabs/Resources/Crate.prefab", "");
            Save("bag", new ArrayList { new GameObject("Crate"), new GameObject("Gone"), 4 });
            Save("crate", new GameObject("Crate"));
            Assert.Equal("Crate", Assert.IsType<GameObject>(Load("crate")).name);
            // The stub Debug.Log writes to the console, so the console is captured to check the
            // missing-prefab message and restored before the assertions run.
            TextWriter output = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);

            object[] items = ((IList)Load("bag")).Cast<object>().ToArray();

            Console.SetOut(output);
            Assert.Equal("Crate", Assert.IsType<GameObject>(items[0]).name);
            Assert.Equal(new object[] { 4 }, items.Skip(1));
            Assert.Contains("Missing Prefab in Resources Folder", log.ToString());
        }
    }
}
