// Stand-in for Bolt, the visual-scripting host of this unit: the Unit base with its port makers,
// the ports, a Flow that carries values, and the attributes that src/SyreLix.cs carries. The host
// side (Define, handing values to inputs, triggering a control input, reading outputs) is what a
// graph does in Unity; no graph, connection, serialization or editor is rebuilt.
using System;
using System.Collections.Generic;

namespace Bolt
{
    public class UnitCategoryAttribute : Attribute
    {
        public UnitCategoryAttribute(string category)
        {
        }
    }

    public class UnitTitleAttribute : Attribute
    {
        public UnitTitleAttribute(string title)
        {
        }
    }

    public class UnitOrderAttribute : Attribute
    {
        public UnitOrderAttribute(int order)
        {
        }
    }

    public class UnitSurtitleAttribute : Attribute
    {
        public UnitSurtitleAttribute(string surtitle)
        {
        }
    }

    public class UnitHeaderInspectableAttribute : Attribute
    {
        public UnitHeaderInspectableAttribute(string label)
        {
        }
    }

    /// <summary>
    /// Named only as an icon type.
    /// </summary>
    public class GetSavedVariable
    {
    }

    public class ValueInput
    {
        public string key { get; set; }

        public object defaultValue { get; set; }
    }

    public class ValueOutput
    {
        public string key { get; set; }
    }

    public class ControlInput
    {
        public string key { get; set; }

        public Func<Flow, ControlOutput> action { get; set; }
    }

    public class ControlOutput
    {
        public string key { get; set; }
    }

    public abstract class Unit
    {
        public List<ControlInput> controlInputs { get; } = new List<ControlInput>();

        public List<ControlOutput> controlOutputs { get; } = new List<ControlOutput>();

        public List<ValueInput> valueInputs { get; } = new List<ValueInput>();

        public List<ValueOutput> valueOutputs { get; } = new List<ValueOutput>();

        public List<(ControlInput source, ControlOutput destination)> successions { get; } = new List<(ControlInput, ControlOutput)>();

        /// <summary>
        /// Called by the host: rebuilds the ports from Definition.
        /// </summary>
        public void Define()
        {
            controlInputs.Clear();
            controlOutputs.Clear();
            valueInputs.Clear();
            valueOutputs.Clear();
            successions.Clear();
            Definition();
        }

        protected abstract void Definition();

        protected ValueInput ValueInput<T>(string key, T @default = default)
        {
            var port = new ValueInput { key = key, defaultValue = @default };
            valueInputs.Add(port);
            return port;
        }

        protected ValueOutput ValueOutput<T>(string key)
        {
            var port = new ValueOutput { key = key };
            valueOutputs.Add(port);
            return port;
        }

        protected ControlInput ControlInput(string key, Func<Flow, ControlOutput> action)
        {
            var port = new ControlInput { key = key, action = action };
            controlInputs.Add(port);
            return port;
        }

        protected ControlOutput ControlOutput(string key)
        {
            var port = new ControlOutput { key = key };
            controlOutputs.Add(port);
            return port;
        }

        protected void Succession(ControlInput source, ControlOutput destination)
        {
            successions.Add((source, destination));
        }
    }

    /// <summary>
    /// One run through a unit: the values handed to its inputs and the values set on its outputs.
    /// </summary>
    public class Flow
    {
        private readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public T GetValue<T>(ValueInput input)
        {
            return (T)(values.TryGetValue(input, out object value) ? value : input.defaultValue);
        }

        public void SetValue(ValueOutput output, object value)
        {
            values[output] = value;
        }

        /// <summary>
        /// Called by the host: hands a value to an input.
        /// </summary>
        public void SetValue(ValueInput input, object value)
        {
            values[input] = value;
        }

        /// <summary>
        /// Called by the host: the value set on an output, or null when it is unset.
        /// </summary>
        public object GetValue(ValueOutput output)
        {
            return values.TryGetValue(output, out object value) ? value : null;
        }

        /// <summary>
        /// Called by the host: triggers a control input and gives the output that the flow goes on
        /// to.
        /// </summary>
        public ControlOutput Invoke(ControlInput input)
        {
            return input.action(this);
        }
    }
}
