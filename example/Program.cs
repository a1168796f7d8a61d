// The host's part, as a graph in a Unity project would play it: SyreLix nodes save values into
// one group of one file, then a fresh node loads them back by name.
using System;
using System.Collections;
using System.IO;
using Bolt;
using Ludiq;
using TaltaRa;
using UnityEngine;

// A Unity project with this package imported: its Assets, DefaultSave folder and one prefab.
string root = Path.Combine(Directory.GetCurrentDirectory(), "ExampleProject");
Application.dataPath = Path.Combine(root, "Assets");
Application.persistentDataPath = Path.Combine(root, "Persistent");
Directory.CreateDirectory(Application.dataPath + "/Belrerel/BelrerelJson/DefaultSave");
Directory.CreateDirectory(Application.persistentDataPath);
Directory.CreateDirectory(Application.dataPath + "/Resources");
File.WriteAllText(Application.dataPath + "/Resources/Crate.prefab", "");

var list = new AotList { 42, new GameObject("Crate") };
var saves = new (string name, object value)[]
{
    ("player", "Ayla"), ("score", 1200), ("position", new Vector3(1.5f, 0f, -2f)), ("inventory", list),
};

foreach (var (name, value) in saves)
{
    var saver = new SyreLix();
    saver.Define();
    var flow = new Flow();
    flow.SetValue(saver.path, "example");
    flow.SetValue(saver.nodeName, "Hero");
    flow.SetValue(saver.theNames[0], name);
    flow.SetValue(saver.arguments[0], value);
    flow.Invoke(saver.enter);
}

var loader = new SyreLix();
loader.Define();
foreach (var (name, _) in saves)
{
    var flow = new Flow();
    flow.SetValue(loader.path, "example");
    flow.SetValue(loader.nodeName, "Hero");
    flow.SetValue(loader.theNames[0], name);
    flow.Invoke(loader.Load);
    object loaded = flow.GetValue(loader.argumentsOut[0]);
    Console.Write(name + " (" + loaded.GetType().Name + "): ");
    if (loaded is IList items)
    {
        foreach (object item in items)
        {
            Console.Write(item + " (" + item.GetType().Name + ") ");
        }
        Console.WriteLine();
    }
    else
    {
        Console.WriteLine(loaded);
    }
}

foreach (string file in Directory.GetFiles(root, "*.json", SearchOption.AllDirectories))
{
    Console.WriteLine("File: " + Path.GetRelativePath(Directory.GetCurrentDirectory(), file));
}
