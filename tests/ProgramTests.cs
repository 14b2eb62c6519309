/*
 * Runs the built ScriptUpdater.dll through dotnet in a fresh temporary folder, checking its exit
 * code and console output for dumping, verifying and updating scripts. Marked gives this assembly
 * entries to verify against.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ScriptUpdater.Tests
{
	// Two replacements that this assembly lacks, one that it has.
	public class Marked
	{
		[Obsolete("(UnityUpgradable) -> Missing")]
		public int field;

		[Obsolete("a plain deprecation")]
		public int Plain => 0;

		[Obsolete("last marker counts (UnityUpgradable) -> Missing (UnityUpgradable) -> Plain")]
		public int Property => 0;

		/// <summary>
		/// A nested type's entry is scoped by its declaring type, giving Marked.Nested.
		/// </summary>
		[Obsolete("(UnityUpgradable) -> Gone")]
		public class Nested
		{
		}
	}

	public class ProgramTests
	{
		static readonly string Engine = Path.Combine(AppContext.BaseDirectory, "UnityEngine.dll");
		static readonly string Self = typeof(Marked).Assembly.Location;

		/// <summary>
		/// xUnit builds a new instance per test, so each test gets its own folder.
		/// </summary>
		readonly string project = Directory.CreateTempSubdirectory().FullName;

		(int, string) Run(params string[] args)
		{
			// Relative paths such as files.rsp and out resolve against the temporary folder.
			var info = new ProcessStartInfo("dotnet") { WorkingDirectory = project, RedirectStandardOutput = true, RedirectStandardError = true };
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ScriptUpdater.dll"));
			foreach (var arg in args)
				info.ArgumentList.Add(arg);
			using var process = Process.Start(info);
			var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
			process.WaitForExit();
			// Exit codes may come back as 0 to 255, so the sbyte cast turns 255 into -1 and 254
			// into -2.
			return ((sbyte)process.ExitCode, output);
		}

		void Write(string path, string text) => File.WriteAllText(Path.Combine(project, path), text);

		string Read(string path) => File.ReadAllText(Path.Combine(project, path));

		[Fact]
		public void DumpConfigListsMarkedApis()
		{
			Assert.Equal((0, "UnityEngine.Camera.mainCamera -> main\nUnityEngine.GUIText -> UnityEngine.Label\n"), Run("--dump-config", Engine));
		}

		[Fact]
		public void VerifyConfigListsMissingReplacements()
		{
			Assert.Equal((0, "configuration is OK!\n"), Run("--verify-config", Engine));
			// Property -> Plain passes because Marked.Plain exists, and Plain itself has no
			// marker.
			Assert.Equal((-2, "2 invalid configuration found:\nScriptUpdater.Tests.Marked.field -> Missing\nScriptUpdater.Tests.Marked.Nested -> Gone\n"), Run("--verify-config", Self));
			Assert.Equal(-1, Run("--verify-config").Item1);
		}

		/// <summary>
		/// Each tail hides mainCamera in a string and in a comment, and both must survive
		/// unchanged.
		/// </summary>
		[Theory]
		[InlineData("cs", " + @\"\\\" + \"mainCamera\" + '\\'' /* mainCamera */")]
		[InlineData("js", " + 'main\\'Camera' // mainCamera")]
		[InlineData("boo", " + \"\"\"mainCamera\"\"\" # mainCamera")]
		public void UpdatesCodeOnlyAndWritesChangedFiles(string language, string rest)
		{
			Write("Code." + language, "c = Camera.mainCamera" + rest);
			Write("Same." + language, "c = Camera.main" + rest);
			// Code is listed quoted and Same bare; the parser skips -target and the blank line.
			Write("files.rsp", "-target:library\n-d:A;B\n-r:\"" + Engine + "\"\n-r:'System.Xml.dll'\n\n\"Code." + language + "\"\nSame." + language);

			var (code, output) = Run(language, "/editor", "out", "files.rsp");

			Assert.Equal(0, code);
			// Only Code holds a marked API, so one file is counted.
			Assert.EndsWith("(1 file).\n", output);
			Assert.Equal("c = Camera.main" + rest, Read("out/Code." + language));
			// The input stays as it was; only the copy under out changes.
			Assert.Equal("c = Camera.mainCamera" + rest, Read("Code." + language));
			Assert.False(File.Exists(Path.Combine(project, "out/Same." + language)));
		}

		[Fact]
		public void ReportsErrorsAndUnchangedRuns()
		{
			Write("A.cs", "c = Camera.mainCamera;");
			Write("files.rsp", "-r:" + Engine + "\nA.cs");

			// Without an output folder, there are too few arguments.
			var (code, output) = Run("cs", "/editor", "files.rsp");
			Assert.Equal(-1, code);
			Assert.Contains("Too few arguments", output);
			(code, output) = Run("py", "/editor", "out", "files.rsp");
			Assert.NotEqual(0, code);
			Assert.Contains("Unsupported language", output);
			// The output path is a file, so no folder can be made under it.
			(code, output) = Run("cs", "/editor", "files.rsp", "files.rsp");
			Assert.Equal(-2, code);
			Assert.Contains("Error saving updated script", output);

			Write("A.cs", "c = Camera.main;");
			// With no marked API left, the summary counts no files.
			Assert.EndsWith(" (0 files).\n", Run("cs", "/editor", "out", "files.rsp").Item2);
		}
	}
}
