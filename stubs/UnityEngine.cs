// Stand-in for the Unity engine (UnityEngine), the host of this unit: only the members that
// src/SyreLix.cs calls, plus the folders that a host points the paths at. Not the engine.
using System;
using System.IO;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Clamp(value, min, max);
        }
    }

    /// <summary>
    /// The project's folders. By default under the current folder; the host may point them
    /// elsewhere.
    /// </summary>
    public static class Application
    {
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets");

        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Persistent");
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class Object
    {
        public string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Finds "path.prefab" in a Resources folder under Application.dataPath and gives a
        /// GameObject of that name, or null.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!Directory.Exists(Application.dataPath) || !systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
            {
                return null;
            }

            foreach (string folder in Directory.EnumerateDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories))
            {
                if (File.Exists(Path.Combine(folder, path + ".prefab")))
                {
                    return new GameObject(Path.GetFileName(path));
                }
            }

            return null;
        }
    }
}
