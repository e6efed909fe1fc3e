// Stand-in for Microsoft.VisualBasic.Vsa.VsaEngine: the script compiles with Roslyn.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using Microsoft.Vsa;

namespace Microsoft.VisualBasic.Vsa
{
	public class VsaEngine : VsaEngineBase
	{
		// the old engine put this many lines of its own after the line holding "Module"
		private const int LINE_OFFSET = 10;
		private string _module;

		public override bool Compile()
		{
			VsaItem code = Code;
			SyntaxTree tree = VisualBasicSyntaxTree.ParseText(code.SourceText);

			// each event source is a field of the script's module, its text left as written
			_module = tree.GetRoot().DescendantNodes().OfType<ModuleStatementSyntax>().FirstOrDefault()?.Identifier.Text ?? code.Name;
			SyntaxTree sources = VisualBasicSyntaxTree.ParseText($"Partial Module {_module}\n"
				+ string.Concat(code.EventSources.Select(s => $"Public {s.Key} As Global.{s.Value}\n")) + "End Module");

			string runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
			VisualBasicCompilation compilation = VisualBasicCompilation.Create(RootNamespace, new[] { tree, sources },
				PlatformAssemblies.Where(p => Path.GetDirectoryName(p) == runtime).Concat(ReferencePaths()).Distinct()
					.Select(p => MetadataReference.CreateFromFile(p)),
				new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, rootNamespace: RootNamespace,
					globalImports: GlobalImport.Parse("System", "Microsoft.VisualBasic")));

			MemoryStream image = new MemoryStream();
			// GenerateDebugInfo is ignored; a VSA engine builds debug information when it is set.
			EmitResult result = compilation.Emit(image);

			// the line DotNetScriptEngine finds "Module" on, counted from 0
			int at = code.SourceText.IndexOf("Module");
			if (at == -1)
				at = code.SourceText.IndexOf("module");
			int moduleLine = at == -1 ? int.MaxValue : code.SourceText.Take(at).Count(c => c == '\n');

			foreach (Diagnostic d in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
			{
				FileLinePositionSpan span = d.Location.GetLineSpan();
				int line = span.StartLinePosition.Line;
				Error(d.GetMessage(), int.Parse(d.Id.Substring(2)), line + 1 + (line >= moduleLine ? LINE_OFFSET : 0),
					span.StartLinePosition.Character + 1, span.EndLinePosition.Character + 1,
					d.Location.SourceTree?.GetText().Lines[line].ToString());
			}
			if (result.Success)
				Assembly = Assembly.Load(image.ToArray());
			return result.Success;
		}

		public override void Run()
		{
			VsaItem code = Code;
			Type module = Assembly.GetType(RootNamespace + "." + _module);
			foreach (string source in code.EventSources.Keys)
				module.GetField(source).SetValue(null, Site.GetEventSourceInstance(code.Name, source));
		}
	}
}
