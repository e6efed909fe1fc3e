// Stand-in for Microsoft.Vsa (Visual Studio for Applications): the interfaces
// DotNetScriptEngine uses, and the plumbing its two engines share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.Vsa
{
	public enum VsaItemType
	{
		Reference,
		AppGlobal,
		Code
	}

	public enum VsaItemFlag
	{
		None
	}

	public interface IVsaSite
	{
		void GetCompiledState(out byte[] pe, out byte[] debugInfo);
		object GetEventSourceInstance(string itemName, string eventSourceName);
		object GetGlobalInstance(string name);
		void Notify(string notify, object info);
		bool OnCompilerError(IVsaError error);
	}

	public interface IVsaError
	{
		string Description { get; }
		int Number { get; }
		int Line { get; }
		int Severity { get; }
		int StartColumn { get; }
		int EndColumn { get; }
		string LineText { get; }
	}

	public interface IVsaItems
	{
		object CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag);
	}

	public interface IVsaReferenceItem
	{
		string AssemblyName { get; set; }
	}

	public interface IVsaGlobalItem
	{
		string TypeString { get; set; }
	}

	public interface IVsaCodeItem
	{
		string SourceText { get; set; }
		void AddEventSource(string eventSourceName, string eventSourceType);
	}

	public interface IVsaEngine
	{
		string RootMoniker { get; set; }
		IVsaSite Site { get; set; }
		string RootNamespace { get; set; }
		bool GenerateDebugInfo { get; set; }
		IVsaItems Items { get; }
		Assembly Assembly { get; }
		void InitNew();
		void SetOption(string name, object value);
		bool Compile();
		void Run();
		void Close();
	}

	// Every error is reported with severity 0, an error
	public record VsaError(string Description, int Number, int Line, int StartColumn, int EndColumn, string LineText) : IVsaError
	{
		public int Severity => 0;
	}

	// An item of any type; the engine reads what its type needs
	public class VsaItem : IVsaReferenceItem, IVsaGlobalItem, IVsaCodeItem
	{
		public string Name { get; init; }
		public VsaItemType ItemType { get; init; }
		public string AssemblyName { get; set; }
		public string TypeString { get; set; }
		public string SourceText { get; set; }
		public Dictionary<string, string> EventSources { get; } = new();

		public void AddEventSource(string eventSourceName, string eventSourceType) => EventSources[eventSourceName] = eventSourceType;
	}

	public class VsaItems : List<VsaItem>, IVsaItems
	{
		/// <summary>
		/// The flag is ignored and a repeated name adds a second item, whereas Microsoft.Vsa
		/// rejects a name already in use.
		/// </summary>
		public object CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag)
		{
			VsaItem item = new VsaItem { Name = name, ItemType = itemType };
			Add(item);
			return item;
		}
	}

	// What both engines share: the site, the items and the options
	public abstract class VsaEngineBase : IVsaEngine
	{
		protected readonly VsaItems _items = new();
		protected readonly Dictionary<string, object> _options = new();

		public string RootMoniker { get; set; }
		public IVsaSite Site { get; set; }
		public string RootNamespace { get; set; }
		public bool GenerateDebugInfo { get; set; }
		public IVsaItems Items => _items;
		public Assembly Assembly { get; protected set; }

		public void InitNew()
		{
		}

		public void SetOption(string name, object value) => _options[name] = value;

		public abstract bool Compile();
		public abstract void Run();

		public virtual void Close() => Assembly = null;

		protected VsaItem Code => _items.First(i => i.ItemType == VsaItemType.Code);

		protected IEnumerable<VsaItem> ItemsOf(VsaItemType type) => _items.Where(i => i.ItemType == type);

		// The runtime's assemblies and, under a program, the program's own
		protected static readonly string[] PlatformAssemblies = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator);

		// The reference items' files: a full path as it is, a bare name found among
		// PlatformAssemblies; one this platform lacks is left out
		protected IEnumerable<string> ReferencePaths()
		{
			foreach (VsaItem item in ItemsOf(VsaItemType.Reference))
			{
				string path = Path.IsPathRooted(item.AssemblyName) ? item.AssemblyName
					: PlatformAssemblies.FirstOrDefault(p => string.Equals(Path.GetFileName(p), item.AssemblyName, StringComparison.OrdinalIgnoreCase));
				if (File.Exists(path))
					yield return path;
			}
		}

		// Hands a compile error to the site; the compile fails
		protected bool Error(string description, int number, int line, int startColumn, int endColumn, string lineText)
		{
			Site.OnCompilerError(new VsaError(description, number, line, startColumn, endColumn, lineText));
			return false;
		}
	}
}
