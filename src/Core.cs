/*
 * Replaces whole identifiers in script text with configured new names, skipping comments and
 * string literals. Each updater supplies its comment and string patterns. Update scans every file
 * with one regex and returns only the files whose text changed, already rewritten.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Core
{
	public interface IScriptUpdater
	{
		IEnumerable<SourceFile> Update(SourceFile[] sources, IEnumerable<string> defines, IEnumerable<string> references);
	}

	public class SourceFile
	{
		public string FilePath { get; private set; }
		public string Text { get; set; }

		public static SourceFile For(string path) => new SourceFile { FilePath = path, Text = File.ReadAllText(path) };

		public void Write(string outputPath)
		{
			// If outputPath names an existing file, CreateDirectory throws and the exception
			// reaches the caller.
			var target = Path.Join(outputPath, FilePath);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.WriteAllText(target, Text);
		}
	}

	public abstract class ScriptUpdaterBase : IScriptUpdater
	{
		protected const string Comments = @"//[^\n]*|/\*.*?\*/", Quoted = @"""(?:\\.|[^""\\\n])*""|'(?:\\.|[^'\\\n])*'";

		readonly Dictionary<string, string> replacements = new Dictionary<string, string>();
		readonly Regex tokens;

		protected ScriptUpdaterBase(IConfigurationProvider configuration, string commentsAndStrings)
		{
			// Keyed by old name alone, scope ignored; if two entries share a name, the first wins.
			foreach (var entry in configuration.All)
				replacements.TryAdd(entry.Name, entry.Replacement);
			tokens = new Regex(commentsAndStrings + @"|(?<id>\w+)", RegexOptions.Singleline);
		}

		public IEnumerable<SourceFile> Update(SourceFile[] sources, IEnumerable<string> defines, IEnumerable<string> references)
		{
			var updated = new List<SourceFile>();
			foreach (var source in sources)
			{
				// Comments and strings are matched whole, so words inside them never reach the id
				// group: in mainCamera + "mainCamera" only the first becomes main, and mainCameraX
				// stays.
				var text = tokens.Replace(source.Text, m => m.Groups["id"].Success && replacements.TryGetValue(m.Value, out var replacement) ? replacement : m.Value);
				if (text == source.Text)
					continue;
				source.Text = text;
				updated.Add(source);
			}
			return updated;
		}
	}
}
