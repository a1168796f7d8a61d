// Stand-in for Ludiq, the base library of the Bolt add-on: the attributes that src/SyreLix.cs
// carries, which only the host's serializer and inspector read, and AotList, a plain list.
using System;
using System.Collections;

namespace Ludiq
{
    public class DoNotSerializeAttribute : Attribute
    {
    }

    public class InspectableAttribute : Attribute
    {
    }

    public class SerializeAsAttribute : Attribute
    {
        public SerializeAsAttribute(string name)
        {
        }
    }

    public class TypeIconAttribute : Attribute
    {
        public TypeIconAttribute(Type type)
        {
        }
    }

    public sealed class AotList : ArrayList
    {
    }
}
