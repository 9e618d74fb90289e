// Working replacement of the maker's toolkit, called members only: the script language and the battery-wide variable store.
// A script is the body of a C# class (methods and fields), compiled once by Roslyn. A line starting with
// `global TYPE name;` declares a battery variable the script sets, `extern TYPE name;` one it reads; the pre-pass blanks
// the keyword, so they become fields and every line and column stays where the user wrote it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BGC.Reports;
using LightJson;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace BGC.Scripting
{
    public static class ScriptParser
    {
        // One line before the script, so the compiler's 0-based line number is the script's 1-based one.
        private const string Prefix =
            "using System; using System.Collections.Generic; using System.Linq; using BGC.Audio.Visualization; using static System.Math; public class ScriptBody {\n";
        private static readonly Regex variableLine =
            new Regex(@"^[ \t]*(global|extern)\s+[^;=]*?([A-Za-z_]\w*)\s*[;=]", RegexOptions.Multiline);
        private static readonly Dictionary<string, Script> compiled = new Dictionary<string, Script>();
        private static MetadataReference[] references;

        /// <summary>Throws ScriptParsingException on bad syntax or when a required function is missing or differs.</summary>
        public static Script LexAndParseScript(string script, params FunctionSignature[] requiredFunctions)
        {
            script = script ?? "";
            Script parsed;
            lock (compiled)
            {
                if (!compiled.TryGetValue(script, out parsed))
                {
                    parsed = Compile(script);
                    compiled.Add(script, parsed);
                }
            }

            foreach (FunctionSignature signature in requiredFunctions)
            {
                parsed.Require(signature, script);
            }

            return parsed;
        }

        private static Script Compile(string text)
        {
            char[] body = text.ToCharArray();
            MatchCollection variables = variableLine.Matches(text);
            foreach (Match match in variables)
            {
                Array.Fill(body, ' ', match.Groups[1].Index, match.Groups[1].Length);
            }

            if (references == null)
            {
                string runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
                references = new[] { typeof(object).Assembly.Location, "System.Runtime.dll", "System.Linq.dll", "System.Collections.dll" }
                    .Select(file => (MetadataReference)MetadataReference.CreateFromFile(Path.Combine(runtime, file)))
                    .Append(MetadataReference.CreateFromFile(typeof(Audio.Visualization.PlotPoint).Assembly.Location))
                    .ToArray();
            }

            SyntaxTree tree = CSharpSyntaxTree.ParseText(Prefix + new string(body) + "\n}");
            CSharpCompilation compilation = CSharpCompilation.Create(
                "Script" + Guid.NewGuid().ToString("N"),
                new[] { tree },
                references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            // Syntax errors come before the rest, each kind in the order of the text.
            using MemoryStream image = new MemoryStream();
            Diagnostic error = FirstError(tree.GetDiagnostics()) ?? FirstError(compilation.Emit(image).Diagnostics);
            if (error != null)
            {
                throw Error(text, error.Location.SourceSpan.Start - Prefix.Length, error.GetMessage(CultureInfo.InvariantCulture));
            }

            Type type = Assembly.Load(image.ToArray()).GetType("ScriptBody");
            List<Script.Variable> bound = new List<Script.Variable>();
            foreach (Match match in variables)
            {
                FieldInfo field = type.GetField(match.Groups[2].Value, Script.Members);
                if (field == null)
                {
                    throw Error(text, match.Groups[1].Index, $"{match.Groups[1].Value} variable {match.Groups[2].Value} must be declared outside of functions");
                }

                bound.Add(new Script.Variable(new KeyInfo(field.Name, field.FieldType), field, match.Groups[1].Value == "global"));
            }

            return new Script(type, bound);
        }

        private static Diagnostic FirstError(IEnumerable<Diagnostic> diagnostics) => diagnostics
            .Where(diagnostic => diagnostic.Severity == DiagnosticSeverity.Error)
            .OrderBy(diagnostic => diagnostic.Location.SourceSpan.Start)
            .FirstOrDefault();

        /// <summary>The exception for a position (index into the script, clamped to it) as 1-based line and column.</summary>
        internal static ScriptParsingException Error(string text, int index, string message)
        {
            string before = text.Substring(0, Math.Clamp(index, 0, text.Length));
            return new ScriptParsingException(before.Count(c => c == '\n') + 1, before.Length - before.LastIndexOf('\n'), message);
        }
    }

    public class Script
    {
        internal const BindingFlags Members =
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal readonly struct Variable
        {
            public readonly KeyInfo info;
            public readonly FieldInfo field;
            public readonly bool declared;

            public Variable(KeyInfo info, FieldInfo field, bool declared)
            {
                this.info = info;
                this.field = field;
                this.declared = declared;
            }
        }

        private readonly Type type;
        private readonly List<Variable> variables;

        internal Script(Type type, List<Variable> variables)
        {
            this.type = type;
            this.variables = variables;
        }

        internal void Require(FunctionSignature signature, string text)
        {
            Type[] parameters = (signature.arguments ?? Array.Empty<VariableData>()).Select(argument => argument.type).ToArray();
            MethodInfo method = type.GetMethod(signature.identifier, Members, null, parameters, null);
            if (method == null || method.ReturnType != signature.returnType)
            {
                Match named = Regex.Match(text, $@"\b{Regex.Escape(signature.identifier)}\s*\(");
                throw ScriptParser.Error(text, named.Success ? named.Index : 0,
                    $"Required function {signature.identifier}({string.Join(", ", parameters.Select(p => p.Name))}) " +
                    $"returning {signature.returnType.Name} is missing or has another signature");
            }
        }

        /// <summary>Binds the script's variables to the battery's: every one the context holds is read in.</summary>
        public ScriptRuntimeContext PrepareScript(GlobalRuntimeContext context)
        {
            object instance;
            try
            {
                instance = Activator.CreateInstance(type);
            }
            catch (TargetInvocationException exception)
            {
                throw new ScriptRuntimeException(exception.InnerException.Message);
            }

            foreach (Variable variable in variables)
            {
                if (context.TryGetVariable(variable.info.key, out object value))
                {
                    if (value != null && !variable.info.valueType.IsInstanceOfType(value))
                    {
                        throw new ScriptRuntimeException($"Variable {variable.info.key} holds a {value.GetType().Name}, not a {variable.info.valueType.Name}");
                    }

                    variable.field.SetValue(instance, value);
                }
                else if (!variable.declared)
                {
                    throw new ScriptRuntimeException($"Variable {variable.info.key} was never set");
                }
            }

            return new ScriptRuntimeContext(instance, context);
        }

        public T ExecuteFunction<T>(string functionName, ScriptRuntimeContext context) =>
            Invoke(functionName, context) is T result
                ? result
                : throw new ScriptRuntimeException($"Function {functionName} did not return a {typeof(T).Name}");

        public void ExecuteFunction(string functionName, ScriptRuntimeContext context) => Invoke(functionName, context);

        /// <summary>Battery-wide variables the script sets.</summary>
        public IEnumerable<KeyInfo> GetDeclarations() => variables.Where(v => v.declared).Select(v => v.info);

        /// <summary>Battery-wide variables the script reads, which earlier stages must supply.</summary>
        public IEnumerable<KeyInfo> GetDependencies() => variables.Where(v => !v.declared).Select(v => v.info);

        /// <summary>Runs a parameterless function, then writes the declared variables back to the battery's context.</summary>
        private object Invoke(string functionName, ScriptRuntimeContext context)
        {
            MethodInfo method = type.GetMethod(functionName, Members, null, Type.EmptyTypes, null)
                ?? throw new ScriptRuntimeException($"Function {functionName}() not found");
            object result;
            try
            {
                result = method.Invoke(context.instance, null);
            }
            catch (TargetInvocationException exception)
            {
                throw new ScriptRuntimeException(exception.InnerException.Message);
            }

            foreach (Variable variable in variables.Where(v => v.declared))
            {
                context.global.SetVariable(variable.info.key, variable.field.GetValue(context.instance));
            }

            return result;
        }
    }

    /// <summary>One prepared run of a script against a battery's variables.</summary>
    public class ScriptRuntimeContext
    {
        internal readonly object instance;
        internal readonly GlobalRuntimeContext global;

        internal ScriptRuntimeContext(object instance, GlobalRuntimeContext global)
        {
            this.instance = instance;
            this.global = global;
        }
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

        internal bool TryGetVariable(string key, out object value) => variables.TryGetValue(key, out value);

        /// <summary>Snapshot of every variable, for the logs.</summary>
        public JsonObject Serialize()
        {
            JsonObject data = new JsonObject();
            foreach (KeyValuePair<string, object> variable in variables)
            {
                data.Add(variable.Key, ToJson(variable.Value));
            }

            return data;
        }

        private static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return default;
                case bool flag:
                    return flag;
                case string text:
                    return text;
                case IEnumerable items:
                    JsonArray array = new JsonArray();
                    foreach (object item in items)
                    {
                        array.Add(ToJson(item));
                    }

                    return array;
                case IConvertible number when number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal:
                    return Convert.ToDouble(number, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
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
