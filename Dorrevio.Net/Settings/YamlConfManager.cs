using System.Collections.Generic;
using System.IO;
using System.Linq;
using YamlDotNet.RepresentationModel;

namespace Dorrevio.Net.Settings
{
	/// <summary>
	/// Holds the YAML configuration loaded last.
	/// </summary>
	public static class YamlConfManager
	{
		static YamlMappingNode _root;

		public static void LoadYamlConfiguration(string path)
		{
			using (var reader = new StreamReader(path))
			{
				var stream = new YamlStream();
				stream.Load(reader);
				_root = (YamlMappingNode)stream.Documents[0].RootNode;
			}
		}

		/// <summary>
		/// The scalar values of the mapping found by following the keys from the root.
		/// </summary>
		internal static Dictionary<string, string> GetSection(params string[] keys)
		{
			var node = keys.Aggregate(_root, (n, key) => (YamlMappingNode)n[key]);
			return node.Children.Where(c => c.Value is YamlScalarNode)
				.ToDictionary(c => c.Key.ToString(), c => c.Value.ToString());
		}

		public static string GetScalarValue(string section, string key)
		{
			return GetSection(section)[key];
		}
	}
}
