/*
 * Holds a string value that applies when the running build's type matches.
 */
namespace Common
{
	[System.Serializable]
	public class BuildTypeCondition
	{
		public BuildVersions.Types type;
		public string Value;

		public bool IsGood()
		{
			return type == BuildVersions.Instance.CurrentType;
		}
	}
}
