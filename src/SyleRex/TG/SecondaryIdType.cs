/*
 * Identifier kinds for a player: unknown, primary, identity providers and platforms. They carry
 * explicit values 0 to 12, and every member except TEST has a short lowercase Description tag.
 */
using System.ComponentModel;

namespace SyleRex.TG {
	public enum SecondaryIdType {

		[Description("unknown")]
		UNKNOWN = 0,
		[Description("id")]
		PRIMARY = 1,
		[Description("facebook")]
		IDP_FACEBOOK = 2,
		[Description("email")]
		IDP_EMAIL = 3,
		[Description("agc")]
		IDP_APPLEGAMECENTER = 4,
		[Description("gplay")]
		IDP_GOOGLE_PLAY = 5,
		// platform
		[Description("ios")]
		PLATFORM_IOS = 6,
		[Description("android")]
		PLATFORM_ANDROID = 7,
		[Description("mac")]
		PLATFORM_MAC = 8,
		[Description("win")]
		PLATFORM_WINDOWS = 9,
		[Description("lin")]
		PLATFORM_LINUX = 10,
		[Description("wgl")]
		PLATFORM_WEBGL = 11,

		TEST = 12,
	}
}
