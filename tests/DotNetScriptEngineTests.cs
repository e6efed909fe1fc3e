/*
 * Drives DotNetScriptEngine through the example's Host, with one target "tv". Each test compiles a
 * script, runs it only if it compiled, and checks what it printed, the errors it raised and the
 * variables it left. The tests cover choosing and closing the engine, where JScript and VB errors
 * are reported, a script's calls into the host and the environment, the VB module rules and
 * referenced assemblies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Example;
using Intel.DotNetScriptEngine;
using Xunit;

// Each test calls DotNetScriptEngine as the host program does, with the example's host
public class DotNetScriptEngineTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the variables and errors start empty every
	/// time.
	/// </summary>
	private readonly Host _host = new Host(new[] { "tv" });
	private readonly List<CompilationErrorInfo> _errors = new();

	// Compiles and runs the script; returns what it printed
	private string Run(ScriptEngineType type, string code, bool scriptEnv = false, ArrayList references = null)
	{
		StringWriter output = new StringWriter();
		// Both the Host's Console output and a script's print land in this writer.
		Console.SetOut(output);
		// With scriptEnv false the environment is null, so such scripts get no ScriptEnv.
		using (DotNetScriptEngine engine = new DotNetScriptEngine(type, code, _host, scriptEnv ? _host : null, references))
		{
			engine.OnCompilationError += (sender, error) => _errors.Add(error);
			if (engine.Compile())
				engine.Run();
		}
		return output.ToString();
	}

	[Fact]
	public void PicksEngineAndDisposeClosesIt()
	{
		// None is rejected with a plain Exception rather than a compile error.
		Assert.Equal("Unknown script type", Assert.Throws<Exception>(() => Run(ScriptEngineType.None, "")).Message);
		DotNetScriptEngine engine = new DotNetScriptEngine(ScriptEngineType.JScript, "", _host, null, null);
		Assert.True(engine.Compile());
		((IDisposable)engine).Dispose();
		Assert.Throws<InvalidOperationException>(() => engine.Run());
	}

	[Fact]
	public void JScriptSyntaxErrorIsReportedAtItsLine()
	{
		// The colon of "var x : int" is at zero-based index 6 on the second line, so both columns
		// come out as 7.
		Run(ScriptEngineType.JScript, "var a = 1;\nvar x : int = 3;\nprint(a);");
		CompilationErrorInfo error = Assert.Single(_errors);
		Assert.Equal("Unexpected token ':'", error.Description);
		Assert.Equal((2, 7, 7), (error.LineNumber, error.StartColumn, error.EndColumn));
		Assert.Equal("var x : int = 3;", error.LineText);
		Assert.Equal(0, error.Severity);
	}

	[Fact]
	public void JScriptReachesHostScriptEnvAndPrint()
	{
		// Trace: a is "1", b becomes "1"+"2" = "12", then a is cleared. That leaves only b, so the
		// log reads "b1". Level 1 prints as Success. The argument's unset Value and direction
		// print empty, and target 0 exists, so "played" is stored as true and the result passes
		// with tag "tv".
		string output = Run(ScriptEngineType.JScript, @"
			DeviceScriptor.SetVariableValue('a', '1');
			DeviceScriptor.SetVariableValue('b', DeviceScriptor.GetVariableValue('a') + '2');
			DeviceScriptor.ClearVariableValue('a');
			DeviceScriptor.LogMessage(1, DeviceScriptor.GetVariables().join() + DeviceScriptor.GetWritableVariables().length);
			var arg = new Intel.DotNetScriptEngine.ArgInfo();
			arg.Name = 'Speed';
			ScriptEnv.SetVar('played', DeviceScriptor.InvokeUPnPAction(0, 'Play', [arg]));
			ScriptEnv.Result(DeviceScriptor.GetTargets()[0], ScriptEnv.VarExists('played'), 'ok');
			print(ScriptEnv.GetVar('b'));", true);
		Assert.Empty(_errors);
		Assert.Equal("Success: b1\ntarget 0 action Play Speed= ()\nPASS tv: ok\n12\n", output.Replace("\r", ""));
		// The JavaScript boolean reaches the table as a bool, not a string.
		Assert.Equal(true, _host.Variables["played"]);
	}

	[Fact]
	public void VBErrorsAreReportedAtTheirLinesAroundModule()
	{
		Run(ScriptEngineType.VBScript, "Imports Nothing.Here\nModule Script\n" + new string('\n', 9) + "\tSub Main()\n\t\tx = 1\n\tEnd Sub\nEnd Module");
		Assert.Equal(new[] { 1, 13 }, _errors.ConvertAll(e => e.LineNumber));
		Assert.Equal("\t\tx = 1", _errors[1].LineText);
		// x follows two tabs at index 2, giving columns 3 to 4.
		Assert.Equal((30451, 3, 4), (_errors[1].ErrorNumber, _errors[1].StartColumn, _errors[1].EndColumn));
	}

	[Fact]
	public void VBMainReachesHostAndScriptEnvThroughTheEngine()
	{
		// Trace: b becomes "1" & "tv" = "1tv", and after a is cleared only b is writable, so the
		// comment is "b".
		string output = Run(ScriptEngineType.VBScript, @"Module Script
			Sub Main()
				DeviceScriptor.SetVariableValue(""a"", ""1"")
				ScriptEnv.SetVar(""b"", DeviceScriptor.GetVariableValue(""a"") & DeviceScriptor.GetTargets()(0))
				DeviceScriptor.ClearVariableValue(""a"")
				ScriptEnv.Result(""tag"", ScriptEnv.VarExists(""b""), String.Join("","", DeviceScriptor.GetWritableVariables()))
			End Sub
		End Module", true);
		Assert.Empty(_errors);
		Assert.Equal("PASS tag: b\n", output.Replace("\r", ""));
		Assert.Equal("1tv", _host.GetVariableValue("b"));
	}

	[Fact]
	public void VBModuleMustBeScriptWithMain()
	{
		// Only a module named Script with a Sub Main is accepted; anything else throws from the
		// engine, with its message as written.
		Assert.StartsWith("The VBScript Module name is not \"Script\"",
			Assert.Throws<Exception>(() => Run(ScriptEngineType.VBScript, "Module Other\nSub Main()\nEnd Sub\nEnd Module")).Message);
		Assert.Equal("Failed to get the Main funtion",
			Assert.Throws<Exception>(() => Run(ScriptEngineType.VBScript, "Module Script\nSub Start()\nEnd Sub\nEnd Module")).Message);
	}

	[Fact]
	public void ReferencedAssembliesReachScripts()
	{
		// A bare file name is looked up among the runtime's assemblies, and both engines then
		// reach System.Xml by its full name.
		ArrayList references = new ArrayList { "System.Xml.dll" };
		string output = Run(ScriptEngineType.VBScript, "Module Script\nSub Main()\nConsole.Write(New System.Xml.XmlDocument().Name)\nEnd Sub\nEnd Module", false, references)
			+ Run(ScriptEngineType.JScript, "print(new System.Xml.XmlDocument().Name)", false, references);
		Assert.Equal("#document#document", output.TrimEnd());
		// Without that reference the Windows Forms type is unknown, which gives exactly one
		// compile error.
		Run(ScriptEngineType.VBScript, "Module Script\nSub Main()\nSystem.Windows.Forms.Application.Exit()\nEnd Sub\nEnd Module");
		Assert.Equal(30456, Assert.Single(_errors).ErrorNumber);
	}
}
