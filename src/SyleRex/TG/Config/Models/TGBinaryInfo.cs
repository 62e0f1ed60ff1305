namespace SyleRex.TG.Config.Models
{
	/// <summary>
	/// A binary value: the location of its file in the bundle, e.g. "files/file0".
	/// </summary>
	public class TGBinaryInfo
	{
		public string Location;
	}
}
