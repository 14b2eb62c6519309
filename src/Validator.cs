/*
 * Checks that each configured replacement names a type, or a type's member, found in the given
 * assemblies.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using static APIUpdater.Framework.Configuration.ObsoleteAttributeBasedConfigurationFactory;

namespace APIUpdater.Framework.Configuration.Validator
{
	public class ConfigurationValidator
	{
		public ConfigurationValidator(IConfigurationProvider configuration, IEnumerable<string> assemblyPaths)
		{
			var names = new HashSet<string>();
			foreach (var path in assemblyPaths)
				using (var module = ModuleDefinition.ReadModule(path))
					foreach (var type in module.GetTypes())
					{
						var typeName = NameOf(type);
						names.Add(typeName);
						names.UnionWith(MembersOf(type).Select(m => typeName + "." + m.Name));
					}
			// Tries Scope.Replacement, then Replacement alone: Camera.mainCamera -> main matches
			// UnityEngine.Camera.main, while GUIText -> UnityEngine.Label matches only as written.
			InvalidEntries = configuration.All.Where(e => !names.Contains(e.Scope + "." + e.Replacement) && !names.Contains(e.Replacement)).ToList();
		}

		public IEnumerable<ConfigurationEntry> InvalidEntries { get; }

		public bool IsValid() => !InvalidEntries.Any();
	}
}
