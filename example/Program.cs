/*
 * Runs a .js or .vb script file through DotNetScriptEngine and prints what the script leaves
 * behind. Host backs both the host interface and the compliance-test environment with the same
 * table, so a value stored through either interface is visible through the other. Main picks the
 * engine from the file's extension and passes the same Host in both roles, with no references. If
 * compilation fails, it prints each error and returns 1 without running the script. Otherwise,
 * after the engine is disposed, it prints every variable in key order and returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComplianceTest;
using Intel.DotNetScriptEngine;

namespace Example
{
	/// <summary>
	/// The host program's part: its variables, targets, log and UPnP
	/// actions, and the compliance test environment, over one table
	/// of variables in memory
	/// </summary>
	public class Host : DotNetScriptHostInterface, IScriptEnv
	{
		/// <summary>
		/// Both interfaces read and write this table. Through SetVar it can hold any object, not
		/// only the strings SetVariableValue stores. Being sorted, it gives GetVariables and the
		/// final dump in key order.
		/// </summary>
		public readonly SortedDictionary<string, object> Variables = new();
		private readonly string[] _targets;

		public Host(string[] targets)
		{
			_targets = targets;
		}

		#region DotNetScriptHostInterface members
		public void SetVariableValue(string Name, string Value) => Variables[Name] = Value;
		/// <summary>
		/// A missing name gives null. A non-string value comes back as its ToString, so
		/// SetVar("played", true) reads here as "True".
		/// </summary>
		public string GetVariableValue(string VariableName) => Variables.GetValueOrDefault(VariableName)?.ToString();
		public void ClearVariableValue(string Name) => Variables.Remove(Name);
		public string[] GetVariables() => Variables.Keys.ToArray();
		/// <summary>
		/// Every variable counts as writable, so this is the same list as GetVariables.
		/// </summary>
		public string[] GetWritableVariables() => Variables.Keys.ToArray();
		public string[] GetTargets() => _targets;
		public void LogMessage(LoggingLevels level, string Message) => Console.WriteLine($"{level}: {Message}");

		/// <summary>
		/// The action is only printed, never carried out. The result only says whether TargetIndex
		/// names a target: with one target, 0 gives true while 1 or -1 give false.
		/// </summary>
		public bool InvokeUPnPAction(int TargetIndex, string Action, ArgInfo[] Arguments)
		{
			Console.WriteLine($"target {TargetIndex} action {Action}"
				+ string.Concat(Arguments.Select(a => $" {a.Name}={a.Value} ({a.direction})")));
			return TargetIndex >= 0 && TargetIndex < _targets.Length;
		}
		#endregion DotNetScriptHostInterface members

		#region IScriptEnv members
		public bool VarExists(string name) => Variables.ContainsKey(name);
		public object GetVar(string name) => Variables.GetValueOrDefault(name);

		public bool SetVar(string name, object newValue)
		{
			// Adds or overwrites, so the result is always true.
			Variables[name] = newValue;
			return true;
		}

		/// <summary>
		/// True only if the name was present.
		/// </summary>
		public bool ResetVar(string name) => Variables.Remove(name);
		public void Log(LoggingLevel level, string line) => Console.WriteLine($"{level}: {line}");
		public void Result(string assertionTag, bool passFail, string comment) => Console.WriteLine($"{(passFail ? "PASS" : "FAIL")} {assertionTag}: {comment}");
		public void Abort(string reason) => Console.WriteLine("ABORT " + reason);
		#endregion IScriptEnv members
	}

	public class Program
	{
		// example FILE [TARGET ...]: compiles and runs FILE, a .js or .vb script
		public static int Main(string[] args)
		{
			// The comparison is exact, so any other extension, ".JS" included, gives None, which
			// the tests show the engine rejects with an exception.
			string extension = Path.GetExtension(args[0]);
			ScriptEngineType type = extension == ".js" ? ScriptEngineType.JScript
				: extension == ".vb" ? ScriptEngineType.VBScript : ScriptEngineType.None;
			// The arguments after the file become the targets, the first at index 0.
			Host host = new Host(args.Skip(1).ToArray());

			using (DotNetScriptEngine engine = new DotNetScriptEngine(type, File.ReadAllText(args[0]), host, host, null))
			{
				engine.OnCompilationError += (sender, error) => Console.WriteLine(
					$"line {error.LineNumber}, columns {error.StartColumn}-{error.EndColumn}, error {error.ErrorNumber}: {error.Description}\n\t{error.LineText}");
				// On a failed compile the script is not run and no variables are printed.
				if (!engine.Compile())
					return 1;
				engine.Run();
			}
			// Runs after the engine is disposed, listing what the script set, sorted by name.
			foreach (KeyValuePair<string, object> variable in host.Variables)
				Console.WriteLine($"{variable.Key} = {variable.Value}");
			return 0;
		}
	}
}
