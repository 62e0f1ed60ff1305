namespace SyleRex.TG.Config.Models
{
	/// <summary>
	/// One config value with the type it was given (a number is held as a double).
	/// </summary>
	public class ConfigurationData
	{
		public TGConfigDataType Type;
		public object Value;
	}
}
