/*
 * Value type holding a location, a path and an integer key that defaults to 0.
 */
namespace SyleRex.TG.Mediator.Config
{
	public struct FilePathData
	{
		public int AdditionalKey;
		public string Location;
		public string Path;

		public FilePathData(string location, string path, int additionalKey = 0)
		{
			AdditionalKey = additionalKey;
			Location = location;
			Path = path;
		}
	}
}
