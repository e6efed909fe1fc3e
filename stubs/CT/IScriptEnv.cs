// Stand-in for CT.dll, the compliance test library: the script environment
// with the members DotNetScriptEngine calls. The caller hands one in.
namespace ComplianceTest
{
	public enum LoggingLevel
	{
	}

	public interface IScriptEnv
	{
		bool VarExists(string name);
		object GetVar(string name);
		bool SetVar(string name, object newValue);
		bool ResetVar(string name);
		void Log(LoggingLevel level, string line);
		void Result(string assertionTag, bool passFail, string comment);
		void Abort(string reason);
	}
}
