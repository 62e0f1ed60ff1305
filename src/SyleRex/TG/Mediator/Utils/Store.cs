/*
 * Enumerates client platforms and app stores, and only Platform members carry lowercase
 * JsonProperty names.
 */
using Newtonsoft.Json;

namespace SyleRex.TG.Mediator.Utils
{
	public enum Platform
	{
		[JsonProperty("ios")]
		Ios = 0,
		[JsonProperty("android")]
		Android = 1,
		[JsonProperty("web")]
		Web = 2,
		[JsonProperty("pc")]
		Pc = 3,
		[JsonProperty("mac")]
		MacOs = 4,
		[JsonProperty("linux")]
		Linux = 5,
		[JsonProperty("unknown")]
		Unknown = 6,
	}

	public enum Store
	{
		/// <summary>
		/// Unknown is zero here, so default(Store) is Unknown, whereas default(Platform) is Ios.
		/// </summary>
		Unknown = 0,
		AppStore = 1,
		Amazon = 2,
		GooglePlay = 3,
		FbCanvas = 4,
	}
}
