/*
 * Resolves a string per build type: the JSON constructor reads "default" plus a "platforms" object
 * whose keys must parse as BuildVersions.Types names, and Get returns the matching value or the
 * default.
 */
using System.Linq;
using OnePF;

namespace Common
{
	[System.Serializable]
	public class Setting
	{
		public BuildTypeCondition[] Conditions;
		public string Default;

		public Setting()
		{
		}

		public Setting(JSON json)
		{
			Default = json.ToString("default");
			
			var platforms = json.ToJSON("platforms");
			Conditions = platforms.fields.Select(field => new BuildTypeCondition
			{
				type = (BuildVersions.Types) System.Enum.Parse(typeof (BuildVersions.Types), field.Key),
				Value = platforms.ToString(field.Key)
			}).ToArray();
		}

		public string Get()
		{
			// Conditions are checked in array order, so the first matching type wins.
			foreach (var condition in Conditions)
				if (condition.IsGood())
					return condition.Value;

			return Default;
		}
	}
}
