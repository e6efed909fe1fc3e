namespace Intel.DotNetScriptEngine
{
	/// <summary>
	/// None is not accepted: the engine constructor throws for it.
	/// </summary>
	public enum ScriptEngineType
	{
		None,		// none specified
		VBScript,	// visual basic script
		JScript		// jscript
	}
}
