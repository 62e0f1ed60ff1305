/*
 * Implements the "==" operator for context values and always returns a Boolean result. The base
 * check rejects unsupported types first. ArgsSame then rejects mismatched kinds, so Int and Double
 * can be compared with each other but a String never with an Int.
 */
using System;
using SyleRex.TG.Config.Context;
using SyleRex.TG.Config.Mutations;

namespace SyleRex.TG.Mediator.Config
{
	public class BinaryEquals : BinaryOperatorInfo
	{
		public BinaryEquals() : base("==")
		{
		}

		public override ContextValueType[] SupportedTypes => new[]
		{
			ContextValueType.Int,
			ContextValueType.Double,
			ContextValueType.Boolean,
			ContextValueType.DateTime,
			ContextValueType.String
		};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			if (!ArgsSame(left.Type, right.Type))
			{
				throw new System.Exception("Equals do not support " + left.Type + " and " + right.Type + " type");
			}

			result.Type = ContextValueType.Boolean;
			switch (left.Type)
			{
				case ContextValueType.Int:
				case ContextValueType.Double:
					// Int and Double share this branch and are compared through NumberValue within
					// DoubleTolerance, so 3 and 3.0000005 are equal while 3 and 3.00001 are not.
					result.Value = Math.Abs(left.NumberValue - right.NumberValue) < DoubleTolerance;
					break;
				case ContextValueType.String:
					result.Value = left.GetString() == right.GetString();
					break;
				case ContextValueType.Boolean:
					result.Value = left.GetBool() == right.GetBool();
					break;
				case ContextValueType.DateTime:
					result.Value = left.GetDateTime() == right.GetDateTime();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}
	}
}
