/*
 * Wraps a script engine error and exposes its details through getters, shifting the reported line
 * number back by an offset given at construction.
 */
using Microsoft.Vsa;

namespace Intel.DotNetScriptEngine
{
	public class CompilationErrorInfo
	{
		private IVsaError error;
		private int LineOffset;
		public CompilationErrorInfo(IVsaError err, int
			lineOffset)
		{
			error = err;
			LineOffset = lineOffset;
		}

		public string Description 
		{
			get { return error.Description; }
		}

		public int ErrorNumber
		{
			get { return error.Number;}
		}

		public int LineNumber
		{
			get 
			{
				if (error.Line > LineOffset)
					return error.Line - LineOffset;
				else
					return error.Line;
			}
		}

		public int Severity
		{
			get { return error.Severity; }
		}
		
		public int StartColumn
		{
			get { return error.StartColumn;}
		}

		public string LineText
		{
			get {return error.LineText;}
		}

		public int EndColumn
		{
			get {return error.EndColumn;}
		}
	}
}
