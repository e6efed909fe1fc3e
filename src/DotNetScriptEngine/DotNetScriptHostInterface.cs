#region Using directives
using System;
#endregion

namespace Intel.DotNetScriptEngine
{
	/// <summary>
	/// Logging levels enum
	/// </summary>
	public enum LoggingLevels
	{
		Information,
		Success,
		Warning,
		Faliure
	}

	/// <summary>
	/// Host interface provided by the PLAYER Workbench IDE
	/// </summary>
	public interface DotNetScriptHostInterface
	{
		void SetVariableValue( string Name, string Value );
		string GetVariableValue( string VariableName );
		void ClearVariableValue( string Name );
		string[] GetVariables();
		string[] GetWritableVariables();
		string[] GetTargets();
		void LogMessage( LoggingLevels level, string Message );
		bool InvokeUPnPAction( int TargetIndex,string Action, ArgInfo[] Arguments ) ;
	}
}
