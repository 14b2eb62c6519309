/*
 * Helpers for quote trimming, reference filtering and merging rename entries from several
 * assemblies.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Util
{
	public static class Extensions
	{
		public static string Unquote(this string value) => value.Trim('"', '\'');

		public static IEnumerable<string> GetUnityAssemblies(this IEnumerable<string> references) =>
			references.Where(r => Path.GetFileName(r).StartsWith("Unity"));

		/// <summary>
		/// Reads each assembly in turn and concatenates its entries; duplicate names across
		/// assemblies are kept.
		/// </summary>
		public static IConfigurationProvider FullConfiguration(this IEnumerable<string> assemblyPaths) =>
			new ListConfigurationProvider(assemblyPaths.SelectMany(a => new ObsoleteAttributeBasedConfigurationFactory(a).Configuration.All).ToList());
	}
}
