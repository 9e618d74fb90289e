// Working replacement of the maker's toolkit, called members only: the script language's types and the battery-wide variable store.
using System;
using System.Collections.Generic;
using BGC.Reports;
using LightJson;

namespace BGC.Scripting
{
    public static class ScriptParser
    {
        /// <summary>Throws ScriptParsingException on bad syntax or when a required function is missing or differs.</summary>
        public static Script LexAndParseScript(string script, params FunctionSignature[] requiredFunctions) =>
            throw new NotImplementedException("waits for: script language");
    }

    public class Script
    {
        public ScriptRuntimeContext PrepareScript(GlobalRuntimeContext context) =>
            throw new NotImplementedException("waits for: script language");

        public T ExecuteFunction<T>(string functionName, ScriptRuntimeContext context) =>
            throw new NotImplementedException("waits for: script language");

        public void ExecuteFunction(string functionName, ScriptRuntimeContext context) =>
            throw new NotImplementedException("waits for: script language");

        /// <summary>Battery-wide variables the script sets.</summary>
        public IEnumerable<KeyInfo> GetDeclarations() =>
            throw new NotImplementedException("waits for: script language");

        /// <summary>Battery-wide variables the script reads, which earlier stages must supply.</summary>
        public IEnumerable<KeyInfo> GetDependencies() =>
            throw new NotImplementedException("waits for: script language");
    }

    /// <summary>One prepared run of a script against a battery's variables.</summary>
    public class ScriptRuntimeContext
    {
    }

    public readonly struct FunctionSignature
    {
        public readonly string identifier;
        public readonly Type returnType;
        public readonly VariableData[] arguments;

        public FunctionSignature(string identifier, Type returnType, params VariableData[] arguments)
        {
            this.identifier = identifier;
            this.returnType = returnType;
            this.arguments = arguments;
        }
    }

    public readonly struct VariableData
    {
        public readonly string identifier;
        public readonly Type type;

        public VariableData(string identifier, Type type)
        {
            this.identifier = identifier;
            this.type = type;
        }
    }

    public readonly struct KeyInfo
    {
        public readonly string key;
        public readonly Type valueType;

        public KeyInfo(string key, Type valueType)
        {
            this.key = key;
            this.valueType = valueType;
        }
    }

    /// <summary>Battery-wide variables by key, shared by every stage of one battery run.</summary>
    public class GlobalRuntimeContext
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        public ReportElement batteryReport;

        public bool VariableExists(string key) => variables.ContainsKey(key);

        /// <summary>Throws KeyNotFoundException for a missing key, InvalidCastException for another type.</summary>
        public T GetVariable<T>(string key) => (T)variables[key];

        public void SetVariable<T>(string key, T value) => variables[key] = value;

        /// <summary>Snapshot of every variable, for the logs.</summary>
        public JsonObject Serialize() => throw new NotImplementedException("waits for: battery run");
    }

    public class ScriptParsingException : Exception
    {
        public readonly int line;
        public readonly int column;

        public ScriptParsingException(int line, int column, string message)
            : base(message)
        {
            this.line = line;
            this.column = column;
        }
    }

    public class ScriptRuntimeException : Exception
    {
        public ScriptRuntimeException(string message)
            : base(message)
        {
        }
    }
}
