/*
 * Parses compiler response files into source, define and reference lists, and derives rename
 * entries from Obsolete attributes in a compiled assembly. The factory reads a module with
 * Mono.Cecil and visits each type with its methods, properties, fields and events. It keeps each
 * one whose Obsolete message holds the marker, recording scope, old name and replacement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration
{
	public class CompilerResponseFile
	{
		public List<string> SourceFiles { get; } = new();
		public List<string> Defines { get; } = new();
		public List<string> References { get; } = new();
	}

	public static class CompilerResponseFileParser
	{
		public static CompilerResponseFile Parse(TextReader reader)
		{
			var responseFile = new CompilerResponseFile();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				var arg = line.Trim();
				// With no colon, IndexOf gives -1 and value is the whole line; quotes around
				// values and source paths are kept.
				var value = arg.Substring(arg.IndexOf(':') + 1);
				// Blank lines and other dash options such as -target:library fall through
				// unrecorded; -d:A;B adds A and B.
				if (arg.StartsWith("-r:") || arg.StartsWith("-reference:"))
					responseFile.References.Add(value);
				else if (arg.StartsWith("-d:") || arg.StartsWith("-define:"))
					responseFile.Defines.AddRange(value.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
				else if (arg.Length > 0 && arg[0] != '-')
					responseFile.SourceFiles.Add(arg);
			}
			return responseFile;
		}
	}

	public interface IConfigurationProvider
	{
		IEnumerable<ConfigurationEntry> All { get; }
	}

	public record ConfigurationEntry(string Scope, string Name, string Replacement)
	{
		public override string ToString() => string.Format("{0}.{1} -> {2}", Scope, Name, Replacement);
	}

	public record ListConfigurationProvider(IEnumerable<ConfigurationEntry> All) : IConfigurationProvider;

	public class ObsoleteAttributeBasedConfigurationFactory
	{
		const string Marker = "(UnityUpgradable) ->";

		public ObsoleteAttributeBasedConfigurationFactory(string assemblyPath)
		{
			// A type's own entry comes first, scoped by its declaring type when nested; ToList
			// runs the query before the module is disposed.
			using (var module = ModuleDefinition.ReadModule(assemblyPath))
				Configuration = new ListConfigurationProvider(module.GetTypes().SelectMany(type =>
					MembersOf(type).Select(m => EntryFor(m, NameOf(type)))
						.Prepend(EntryFor(type, type.IsNested ? NameOf(type.DeclaringType) : type.Namespace))
						.Where(e => e != null)).ToList());
		}

		public IConfigurationProvider Configuration { get; }

		/// <summary>
		/// Cecil separates nested names with '/', so Marked/Nested becomes Marked.Nested.
		/// </summary>
		internal static string NameOf(TypeDefinition type) => type.FullName.Replace('/', '.');

		internal static IEnumerable<IMemberDefinition> MembersOf(TypeDefinition type) =>
			type.Methods.Cast<IMemberDefinition>().Concat(type.Properties).Concat(type.Fields).Concat(type.Events);

		static ConfigurationEntry EntryFor(IMemberDefinition member, string scope)
		{
			var message = member.CustomAttributes
				.Where(a => a.AttributeType.FullName == "System.ObsoleteAttribute" && a.ConstructorArguments.Count > 0)
				.Select(a => a.ConstructorArguments[0].Value as string).FirstOrDefault();
			// LastIndexOf makes the last marker win, so a message with '-> Missing' then '->
			// Plain' yields Plain; a missing or non-string message, or no marker, gives null.
			var index = message?.LastIndexOf(Marker) ?? -1;
			return index < 0 ? null : new ConfigurationEntry(scope, member.Name, message.Substring(index + Marker.Length).Trim());
		}
	}
}
