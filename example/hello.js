// Sets, reads, lists and clears the host's variables, invokes an action and reports a result
DeviceScriptor.SetVariableValue("volume", "7");
DeviceScriptor.SetVariableValue("scratch", "x");
print("volume is " + DeviceScriptor.GetVariableValue("volume"));
DeviceScriptor.ClearVariableValue("scratch");
print("variables: " + DeviceScriptor.GetVariables().join(", "));
print("targets: " + DeviceScriptor.GetTargets().join(", "));
DeviceScriptor.LogMessage(0, "about to play");

var arg = new Intel.DotNetScriptEngine.ArgInfo();
arg.Name = "Speed";
arg.Value = "1";
arg.direction = "in";
var played = DeviceScriptor.InvokeUPnPAction(0, "Play", [arg]);

ScriptEnv.SetVar("played", played);
ScriptEnv.Result("play-1", played, "Play on the first target");
