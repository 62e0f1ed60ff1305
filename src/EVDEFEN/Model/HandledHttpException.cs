using Newtonsoft.Json.Linq;
using HttpException = SyleRex.TG.Core.Exceptions.HttpException;

namespace EVDEFEN.Model {
	/// <summary>
	/// The service answered with a code other than OK; Meta holds its "failures".
	/// </summary>
	public class HandledHttpException : HttpException {
		public readonly ExceptionCode Code;
		public readonly JObject Meta;

		public HandledHttpException(ExceptionCode code, JObject meta) : base(code + (meta == null ? "" : " " + meta.ToString(Newtonsoft.Json.Formatting.None))) {
			Code = code;
			Meta = meta;
		}
	}
}
