/*
 * Three updaters that differ only in the comment and string patterns given to the shared scanner.
 */
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;

namespace CSharpUpdater
{
	public class CSharpUpdater : ScriptUpdaterBase
	{
		/// <summary>
		/// Verbatim strings end at an unpaired quote, so @"\" stays one string.
		/// </summary>
		public CSharpUpdater(IConfigurationProvider configuration)
			: base(configuration, Comments + @"|@""(?:[^""]|"""")*""|" + Quoted)
		{
		}
	}
}

namespace UnityScriptUpdater
{
	public class UnityScriptUpdater : ScriptUpdaterBase
	{
		public UnityScriptUpdater(IConfigurationProvider configuration)
			: base(configuration, Comments + "|" + Quoted)
		{
		}
	}
}

namespace BooUpdater
{
	public class BooUpdater : ScriptUpdaterBase
	{
		/// <summary>
		/// Triple-quoted strings may span lines, which Quoted cannot, since it stops at a newline.
		/// </summary>
		public BooUpdater(IConfigurationProvider configuration)
			: base(configuration, "#[^\n]*|" + Comments + @"|"""""".*?""""""|" + Quoted)
		{
		}
	}
}
