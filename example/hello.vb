' Sets, reads, lists and clears the host's variables, invokes an action and reports a result
Module Script
	Sub Main()
		DeviceScriptor.SetVariableValue("volume", "7")
		DeviceScriptor.SetVariableValue("scratch", "x")
		Console.WriteLine("volume is " & DeviceScriptor.GetVariableValue("volume"))
		' Clearing "scratch" before the listing means the printed variables reflect the state
		' after the clear.
		DeviceScriptor.ClearVariableValue("scratch")
		Console.WriteLine("variables: " & String.Join(", ", DeviceScriptor.GetVariables()))
		Console.WriteLine("targets: " & String.Join(", ", DeviceScriptor.GetTargets()))

		Dim arg As New Intel.DotNetScriptEngine.ArgInfo()
		arg.Name = "Speed"
		arg.Value = "1"
		arg.direction = "in"
		' The action goes to target index 0 with a one-element argument array, and its Boolean
		' outcome feeds both the stored variable and the reported result.
		Dim played As Boolean = DeviceScriptor.InvokeUPnPAction(0, "Play", New Intel.DotNetScriptEngine.ArgInfo() {arg})

		ScriptEnv.SetVar("played", played)
		ScriptEnv.Result("play-1", played, "Play on the first target")
	End Sub
End Module
