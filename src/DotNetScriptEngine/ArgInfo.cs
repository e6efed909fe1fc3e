/*
 * Holds one argument's name, value and direction as public strings.
 */
using System;

namespace Intel.DotNetScriptEngine
{
	public class ArgInfo
	{
		public String Name;
		public String Value;
		public String direction;
		
		public ArgInfo()
		{
		}
	}
}
