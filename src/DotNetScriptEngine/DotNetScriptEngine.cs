using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Vsa;


namespace Intel.DotNetScriptEngine
{
	// Delegate used to notify client of compilation 
	// errors
	public delegate void CompilationErrorHandler(DotNetScriptEngine
		sender,
		CompilationErrorInfo error);

	/// <summary>
	/// DotNetScriptEngine is the DevelopmentKit to
	/// help in compiling and executing JScript.NET
	/// scripts.
	/// Path -- path to location from which the assembly
	/// is executed
	/// ScriptCode -- the actual script code
	/// Interface -- instance to use for transferring
	/// calls between script routines and the host
	/// program. Routines in the script may call
	/// methods in this interface (such as printing
	/// log messages, getting control information)
	/// </summary>
	public class DotNetScriptEngine:IVsaSite,IDisposable
	{
		private const int LINE_OFFSET = 10;
		private IVsaEngine _engine;
		private static TextWriter _jsStream = null;
		private ScriptEngineType etype;
		private int FirstLineContainsModule = -1;

		public event CompilationErrorHandler
			OnCompilationError;

		// Human readable interface which scripts can call
		public DotNetScriptHostInterface hostInterface;

		//Interface for DHScript to call !
		public ComplianceTest.IScriptEnv DHScriptInterface;

		/// <summary>
		/// Builds the engine and its items. CT.dll and this assembly are always referenced. A null
		/// References list adds the Forms and Xml defaults instead, and a non-null list, even an
		/// empty one, replaces them.
		/// </summary>
		public DotNetScriptEngine(ScriptEngineType et,
			string ScriptCode, DotNetScriptHostInterface
			ScriptorInterface,
			ComplianceTest.IScriptEnv DHScript,
			ArrayList References)
		{
			etype = et;

			//save the script host interface
			hostInterface = ScriptorInterface;
			DHScriptInterface = DHScript;

			//create the script engine

			switch (etype)
			{
				case ScriptEngineType.JScript:
					_engine = new Microsoft.JScript.Vsa.VsaEngine();
					break;
				case ScriptEngineType.VBScript:
					_engine = new Microsoft.VisualBasic.Vsa.VsaEngine();
					break;
				default:
					// ScriptEngineType.None and any other value end up here, so no engine is ever
					// left unset.
					throw new Exception("Unknown script type");
			}

			// The RootMoniker and Site are set before InitNew, because VSA needs both at that
			// point.
			_engine.RootMoniker = "DotNetScriptInterface://DotNetScriptInterface";
			_engine.Site = this;
			_engine.InitNew();

			_engine.RootNamespace = "DeviceScriptorScript";

			// turn on script debugging - doesn't have to
			// be a debug build
			_engine.GenerateDebugInfo = true;

			IVsaItems items;
			IVsaReferenceItem referenceObj;

			items = _engine.Items;

			// add the compliance test library to the script engine
			referenceObj = (IVsaReferenceItem)items.CreateItem("CT.dll",
				VsaItemType.Reference,
				VsaItemFlag.None);
			referenceObj.AssemblyName = "CT.dll";

			// Each entry is cast to string, so a non-string element throws InvalidCastException.
			if (References != null)
			{
				for (int i=0; i < References.Count; i++)
				{
					referenceObj = (IVsaReferenceItem)items.CreateItem((string)References[i],
						VsaItemType.Reference,
						VsaItemFlag.None);
					referenceObj.AssemblyName = (string)References[i];
				}
			} 
			else
			{
				// add the windows.forms and xml library to the script engine
				referenceObj = (IVsaReferenceItem)items.CreateItem("System.Windows.Forms.dll",
					VsaItemType.Reference,
					VsaItemFlag.None);
				referenceObj.AssemblyName = "System.Windows.Forms.dll";

				referenceObj = (IVsaReferenceItem)items.CreateItem("System.Xml.dll",
					VsaItemType.Reference,
					VsaItemFlag.None);
				referenceObj.AssemblyName = "System.Xml.dll";
			}

			//for now assume that the files are in the same path
			
			string LibPath = Assembly.GetExecutingAssembly().Location;
			referenceObj = (IVsaReferenceItem)items.CreateItem(LibPath,
				VsaItemType.Reference,
				VsaItemFlag.None);
			referenceObj.AssemblyName = LibPath;
			{
				// now add the device scriptor *wrapper* 
				// object and the device scriptor program
				IVsaCodeItem codeItem;

				codeItem = (IVsaCodeItem)items.CreateItem("Script",
					VsaItemType.Code,
					VsaItemFlag.None);
				codeItem.SourceText = ScriptCode;

				// VB scripts reach the host through event sources, which resolve through
				// GetEventSourceInstance to this object. JScript gets app globals, which resolve
				// through GetGlobalInstance to the interface objects themselves.
				if (etype != ScriptEngineType.JScript)
				{
					// add an event source that allows the VB.NET
					// script to access the interface to 
					// the script hsot
					codeItem.AddEventSource("DeviceScriptor",
						typeof(DotNetScriptEngine).FullName);

					//JScript does not allow us to Module at the beginning of the file without comment line.
					//have added a parameter in the script implementation... to return the first line number of the module
					if (DHScriptInterface != null)
						codeItem.AddEventSource("ScriptEnv",
							typeof(DotNetScriptEngine).FullName);
					
					// This is the zero-based line of the first "Module"; OnCompilerError uses it
					// to decide which error lines to shift.
					FirstLineContainsModule = CheckTheLineNumber(ScriptCode); //Here I try to get the line number of the script where the Module key word occus.
					//I can just asssume the users will not put module anywhere else.
					
				}
				else
				{
					IVsaGlobalItem globalItem;

					// now add the global object we'll be using, using
					// global scope, and no corresponding source
					{
						globalItem = (IVsaGlobalItem)items.CreateItem("DeviceScriptor",
							VsaItemType.AppGlobal,
							VsaItemFlag.None);
						globalItem.TypeString = "DeviceScriptor";


						// ScriptEnv is registered only when DHScript was supplied, so
						// GetGlobalInstance never hands out a null for it.
						if (DHScriptInterface != null)
						{
							globalItem = (IVsaGlobalItem)items.CreateItem("ScriptEnv",
								VsaItemType.AppGlobal,
								VsaItemFlag.None);
							globalItem.TypeString = "ScriptEnv";
						}
					}
				}
			}
			
			if (et == ScriptEngineType.JScript) 
			 /* we should create print function to help script  */
			{
				_engine.SetOption("print", true);
			}
		}

		// compile and bind the script to generate the 
		// assembly, and then start running the program
		public bool Compile()
		{
			// Returns false when compilation fails; the details arrive earlier through
			// OnCompilerError.
			return _engine.Compile();
		}

		/// <summary>
		/// Runs the compiled script; for VB this also calls Main, since nothing else starts it.
		/// </summary>
		public void Run()
		{
			_engine.Run();
			if (etype == ScriptEngineType.VBScript)
			{
				//Start the main function of VB.Net code
				//This has to be implemented because we cannot call the main function through one of the event handler.
				//Hence the compiled code waits to get a call from us.
				Assembly assembly = _engine.Assembly;
				Type ModuleType = assembly.GetType("DeviceScriptorScript.Script");
				if (ModuleType == null)
				{
					throw new Exception("The VBScript Module name is not \"Script\", This is mandatory for the scrip to run");
				}
					
				// Main must be public and take no parameters, and it must be static because Invoke
				// gets a null target. Exceptions from Main come out wrapped in
				// TargetInvocationException.
				MethodInfo MainFcn = ModuleType.GetMethod("Main");
				if (MainFcn == null)
				{
					throw new Exception("Failed to get the Main funtion");
				}
				MainFcn.Invoke(null, null);
			}
		}
	
		#region IVSASite members
		void IVsaSite.GetCompiledState(out byte[] pe,
			out byte[] debugInfo)
		{
			Trace.WriteLine("IVsaSite.GetCompiledState()");

			// Returning null leaves the engine to keep its compiled state to itself; this site
			// holds no copy.
			pe = null;
			debugInfo = null;
		}

		object IVsaSite.GetEventSourceInstance(string itemName,
		string eventSourceName)
		{

			Trace.WriteLine(string.Format("IVsaSite.GetEventSourceInstance('{0}', '{1}')",
			itemName, eventSourceName));

			switch(eventSourceName)
			{
				case "DeviceScriptor":
					// Both names return this, so VB scripts always go through the forwarding
					// methods below rather than the underlying objects.
					return this;
				case "ScriptEnv":
					return this;
			}
			return null; 
		}

		object IVsaSite.GetGlobalInstance(string name)
		{
			Trace.WriteLine("IVsaSite.GetGlobalInstance('" + name + "')");

			switch(name)
			{
				case "DeviceScriptor":
					return hostInterface;
				case "ScriptEnv":
					return DHScriptInterface;
			}

			return null;
		}

		void IVsaSite.Notify(string notify,
			object info)
		{
			//do nothing
		}
		
		bool IVsaSite.OnCompilerError(IVsaError
			e)
		{
			if (OnCompilationError != null)
			{
				CompilationErrorInfo errorInfo;
				if (FirstLineContainsModule != -1 && e.Line > FirstLineContainsModule)   //=> specify that we should subtract this value from the line number which we show
				{
					errorInfo = new CompilationErrorInfo(e, LINE_OFFSET);
				}
				else
					errorInfo = new CompilationErrorInfo(e, 0);

				OnCompilationError(this, errorInfo);
			}
			// Returning true lets the engine go on reporting further errors, even when no handler
			// is attached.
			return true;
		}
		#endregion IVsaSite members

		#region IDisposable members
		void IDisposable.Dispose()
		{
			if (_engine != null)
				_engine.Close();
		}
		#endregion IDisposable members

		/// <summary>
		/// Counts the '\n' characters before the first plain substring match, so the result is
		/// zero-based. The match can fall anywhere, comments and identifiers included. "module" is
		/// tried only when "Module" is absent, and -1 means neither was found. For example,
		/// "Imports X\r\nModule Script" gives index 11 and one '\n', so the result is 1.
		/// </summary>
		private int CheckTheLineNumber(string Code)
		{
			int LineNumber=(-1);	//Set to a -ve value so it can be determined if the module line could not be found.
			int Length = Code.IndexOf("Module");

			if (Length == -1)
			{
				Length = Code.IndexOf("module");
			}
			if (Length == -1)  
			{
				//The Module word was not found.
				return -1;
			}
			System.CharEnumerator Characters = Code.GetEnumerator();
			LineNumber = 0;
			for (int i=0; i<Length; i++)		//Can show the position instead of line number here.
			{
				Characters.MoveNext();		//Move the next character
				// Counting only '\n' means text with bare '\r' line ends always yields 0.
				if (Characters.Current == '\n')  //We could check for \r also, but in a file both \r\n appear at the end.
					LineNumber++;		//If the char is a linefeed then increment the line number
			}

			return LineNumber;	//else return the calculated line number
		}

		#region HostInterface methods
		/// <summary>
		/// These forward to hostInterface; a null interface throws NullReferenceException on the
		/// first call.
		/// </summary>
		public void SetVariableValue(string Name, string Value)
		{
			hostInterface.SetVariableValue(Name, Value);
		}

		public string GetVariableValue(string VariableName)
		{
			return hostInterface.GetVariableValue(VariableName);
		}

		public void ClearVariableValue(string Name)
		{
			hostInterface.ClearVariableValue(Name);
		}

		public string[] GetVariables()
		{
			return hostInterface.GetVariables();
		}

		public string[] GetWritableVariables()
		{
			return hostInterface.GetWritableVariables();
		}

		public string[] GetTargets()
		{
			return hostInterface.GetTargets();
		}

		public bool InvokeUPnPAction(int TargetIndex, string Action, ArgInfo[] Arguments)
		{
			return hostInterface.InvokeUPnPAction(TargetIndex, Action, Arguments);
		}
		#endregion HostInterface methods

		#region ScriptEnviroment methods

		//WDMV will call these function.  All of them are one line functions, just calling another function
		//in the DHScriptInterface.
		//If someone is using DHScript but not the script environment to provide these functionalites.
		//They must call variables using this interface.
		//					                (i.e. Don't call the receiving object directly.)

		public bool VarExists(string name)
		{
		    // Throws NullReferenceException when the engine was built without DHScript.
		    return DHScriptInterface.VarExists(name);
		}

		public object GetVar(string name)
		{
		    return DHScriptInterface.GetVar(name);
		}

		public bool SetVar(string name, object newValue)
		{
		    return DHScriptInterface.SetVar(name, newValue);
		}

		public bool ResetVar(string name)
		{
           return DHScriptInterface.ResetVar(name);
		}

		//This is remaining becuase we dont want to implement the DHScript IScriptEnv interface but simple call specific
		//required mehtods in the script environment.
		private void Log(ComplianceTest.LoggingLevel level, string line)
		{
            DHScriptInterface.Log(level, line);
		}

		//the caller is responsible for the assertion Tag to be within the scope of that section.
		public void Result(string assertionTag, bool passFail, string comment)
		{
            DHScriptInterface.Result(assertionTag, passFail, comment);
		}

		public void Abort(string reason)
		{
            DHScriptInterface.Abort(reason);
		}
		
		#endregion ScriptEnviroment methods
	}
}
