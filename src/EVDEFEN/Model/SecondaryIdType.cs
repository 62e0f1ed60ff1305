/*
 * Kinds of secondary identifier, covering identity providers and platforms; each is tagged through
 * System.ComponentModel's DescriptionAttribute with a short lowercase code.
 */
using System.ComponentModel;

namespace EVDEFEN.Model {
	public enum SecondaryIdType {
		[Description ("unknown")]
		UNKNOWN,
		[Description ("facebook")]
		IDP_FACEBOOK,
		[Description ("email")]
		IDP_EMAIL,
		[Description ("agc")]
		IDP_APPLEGAMECENTER,
		[Description ("gplay")]
		IDP_GOOGLE_PLAY,
		[Description ("ios")]
		PLATFORM_IOS,
		[Description ("android")]
		PLATFORM_ANDROID,
		[Description ("mac")]
		PLATFORM_MAC,
		[Description ("win")]
		PLATFORM_WINDOWS,
		[Description ("lin")]
		PLATFORM_LINUX,
		[Description("wgl")]
		PLATFORM_WEBGL,
		/// <summary>
		/// TEST alone has no Description attribute, so a lookup of its description attribute finds
		/// none.
		/// </summary>
		TEST
	}
}
