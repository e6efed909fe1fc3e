// Stand-in for Microsoft.JScript.Vsa.VsaEngine: the script runs on Jint, an
// ECMAScript interpreter, so JScript.NET's own syntax (var x : int, import) is a syntax error.
using System;
using System.Linq;
using System.Reflection;
using Acornima;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using Microsoft.Vsa;

namespace Microsoft.JScript.Vsa
{
	public class VsaEngine : VsaEngineBase
	{
		private Prepared<Acornima.Ast.Script>? _script;

		/// <summary>
		/// Only parses, so Assembly stays null; JScript.NET compiles the script to an assembly.
		/// </summary>
		public override bool Compile()
		{
			string code = Code.SourceText;
			try
			{
				_script = Engine.PrepareScript(code);
				return true;
			}
			catch (ScriptPreparationException e) when (e.InnerException is ParseErrorException p)
			{
				string line = code.Split('\n')[p.LineNumber - 1].TrimEnd('\r');
				return Error(p.Description, p.HResult, p.LineNumber, p.Column + 1, p.Column + 1, line);
			}
		}

		public override void Run()
		{
			Assembly[] assemblies = ReferencePaths().Select(Assembly.LoadFrom).ToArray();
			Engine engine = new Engine(o => o.AllowClr(assemblies));

			// as in JScript.NET, a referenced type is reached by its full name
			foreach (string ns in assemblies.SelectMany(a => a.GetExportedTypes().Concat(a.GetForwardedTypes()))
				.Select(t => t.Namespace?.Split('.')[0]).Where(n => n != null).Distinct())
				engine.SetValue(ns, new NamespaceReference(engine, ns));

			foreach (VsaItem item in ItemsOf(VsaItemType.AppGlobal))
				engine.SetValue(item.Name, Site.GetGlobalInstance(item.Name));

			if (_options.TryGetValue("print", out object print) && (bool)print)
				engine.SetValue("print", new Action<JsValue>(v => Console.WriteLine(v)));

			engine.Execute(_script.Value);
		}

		public override void Close() => _script = null;
	}
}
