/*
 * Rewrites Unity scripts for a chosen language and writes the results to an output folder, or
 * checks or prints the API-update configuration read from an assembly. Main picks the mode from
 * the arguments. An update run builds a configuration from the Unity assemblies among a compiler
 * response file's references and chooses a language updater. It then runs that updater over the
 * listed source files, saves each result and prints timings. The exit code reports success, the
 * number of invalid configuration entries, or an update or save failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Configuration.Validator;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Util;
using BooUpdater;
using CSharpUpdater;
using UnityScriptUpdater;

namespace ScriptUpdater
{
	class Program
	{
		static int Main(string[] args)
		{
			// Verify mode is checked first, so it applies whatever the other arguments are.
			if (args.Length > 0 && args[0] == "--verify-config")
				return ValidateConfigurationFromAttributes(args);

			// Dump mode needs exactly two arguments; "--dump-config" with any other count falls
			// through to the update-run argument check.
			if (args.Length == 2 && args[0] == "--dump-config")
			{
				DumpConfiguration(args[1]);
				return 0;
			}

			// An update run takes the language key, Unity data path, output path and response file
			// path, in that order, and each may be quoted.
			if (args.Length < 4)
			{
				Console.Error.WriteLine("Too few arguments provided to ScriptUpdater. Expected 4 (source extension, unity editor path, output path and response file) got {0} ({1})", args.Length, string.Join(",", args));
				return -1;
			}

			var responseFile = CompilerResponseFileParser.Parse(new StringReader(File.ReadAllText(args[3].Unquote())));
			var configurationProvider = ConfigurationProviderFor(responseFile);
			var scriptUpdater = ScriptUpdaterFor(args[0], configurationProvider);

			var outputPath = args[2].Unquote();

			try
			{
				// Exceptions thrown while updating or saving are printed after a blank line and
				// turned into -1.
				return UpdateLanguage(scriptUpdater, CompilerResponseFileParser.Parse(new StringReader(File.ReadAllText(args[3].Unquote()))), args[1].Unquote(), outputPath);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("{0}{1}", Environment.NewLine, e);
				return -1;
			}
		}

		private static void DumpConfiguration(string assemblyPath)
		{
			var factory = new ObsoleteAttributeBasedConfigurationFactory(assemblyPath);
			var originalColor = Console.ForegroundColor;
			Console.ForegroundColor = ConsoleColor.Yellow;
			foreach (var c in factory.Configuration.All)
				Console.WriteLine(c);
			Console.ForegroundColor = originalColor;
		}

		/// <summary>
		/// Only the first path after the flag is checked, and any further ones are ignored. The
		/// exit code is 0 when the configuration is valid, otherwise the negated number of invalid
		/// entries, so three bad entries give -3.
		/// </summary>
		private static int ValidateConfigurationFromAttributes(string[] args)
		{
			var assemblies = args.Skip(1);
			if (assemblies.Count() == 0)
			{
				Console.Error.WriteLine("Invalid arguments. Usage: ScriptUpdater --verify-config {path of assembly to check}");
				return -1;
			}
			var assemblyToCheck = assemblies.ElementAt(0);
			var factory = new ObsoleteAttributeBasedConfigurationFactory(assemblyToCheck);
			var validator = new ConfigurationValidator(factory.Configuration, new[] { assemblyToCheck });
			if (validator.IsValid())
			{
				Console.WriteLine("configuration is OK!");
				return 0;
			}

			Console.WriteLine("{0} invalid configuration found:", validator.InvalidEntries.Count());
			var originalColor = Console.ForegroundColor;
			Console.ForegroundColor = ConsoleColor.Yellow;
			foreach (var item in validator.InvalidEntries)
				Console.WriteLine(item);
			Console.ForegroundColor = originalColor;
			return -validator.InvalidEntries.Count();
		}

		private static IScriptUpdater ScriptUpdaterFor(string targetLanguage, IConfigurationProvider configProvider)
		{
			// Keys are matched exactly and case-sensitively, so "CS" or "cs " reaches the throw
			// below.
			switch (targetLanguage)
			{
				case "cs":
					return new CSharpUpdater.CSharpUpdater(configProvider);
				case "js":
					return new UnityScriptUpdater.UnityScriptUpdater(configProvider);
				case "boo":
					return new BooUpdater.BooUpdater(configProvider);
			}

			throw new Exception(string.Format("Unsupported language speficied to script updater: {0}", targetLanguage));
		}

		private static IConfigurationProvider ConfigurationProviderFor(CompilerResponseFile responseFile)
		{
			return responseFile.References.Select(r => r.Unquote()).GetUnityAssemblies().FullConfiguration();
		}

		private static int UpdateLanguage(IScriptUpdater updater, CompilerResponseFile responseFile, string unityDataPath, string outputPath = "")
		{
			// The Mono 2.0 mscorlib and System assemblies under the Unity data path are added to
			// the response file's references before these are passed to the updater.
			var unityFrameworkPaths = new[]
			    {
			        Path.Combine(unityDataPath, "Mono/lib/mono/2.0/mscorlib.dll"),
			        Path.Combine(unityDataPath, "Mono/lib/mono/2.0/System.dll")
			    };

			var timeToUpdate = new Stopwatch();
			timeToUpdate.Start();
			// Source files, defines and references all come from the response file, and every path
			// is unquoted before use.
			var updatedFiles = updater.Update(responseFile.SourceFiles.Select(s => SourceFile.For(s.Unquote())).ToArray(), responseFile.Defines, responseFile.References.Concat(unityFrameworkPaths).Select(ap => ap.Unquote()));
			timeToUpdate.Stop();

			return SaveUpdatedSourcesAndReportTiming(updatedFiles, outputPath, timeToUpdate.ElapsedMilliseconds);
		}

		private static int SaveUpdatedSourcesAndReportTiming(IEnumerable<SourceFile> files, string outputPath, long timeToUpdate)
		{
			var timeToSave = new Stopwatch();
			timeToSave.Start();
			var ret = SaveUpdatedSources(files, outputPath);
			timeToSave.Stop();

			// Timings are printed even when saving failed, because the save result is returned
			// only after logging.
			LogTimings(timeToUpdate, timeToSave.ElapsedMilliseconds, files);

			return ret;
		}

		private static void LogTimings(long timeToUpdate, long timeToSave, IEnumerable<SourceFile> output)
		{
			var fileCount = output.Count();
			var pluralSuffix = fileCount == 1 ? "" : "s";
			Console.WriteLine("{0}ms to update / {1} to save ({2} file{3}).", timeToUpdate, timeToSave, fileCount, pluralSuffix);
		}

		private static int SaveUpdatedSources(IEnumerable<SourceFile> output, string outputPath)
		{
			// Saving stops at the first file that fails and leaves earlier files written. Access
			// denial returns 2 and any other error returns -2.
			foreach (var file in output)
				try
				{
					file.Write(outputPath);
				}
				catch (UnauthorizedAccessException e)
				{
					Console.Error.WriteLine("Unable to save updated script: {0}", e.Message);
					return 2;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Error saving updated script: {0}", e.Message);
					return -2;
				}

			return 0;
		}
	}
}
