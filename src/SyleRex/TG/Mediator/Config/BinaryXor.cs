/*
 * Implements "^" as bitwise exclusive-or on two Int operands and gives an Int, for example 6 ^ 3
 * gives 5. Any other operand type is rejected by the base check.
 */
using SyleRex.TG.Config.Context;
using SyleRex.TG.Config.Mutations;

namespace SyleRex.TG.Mediator.Config
{
	public class BinaryXor : BinaryOperatorInfo
	{
		public BinaryXor() : base("^")
		{
		}

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			result.Type = ContextValueType.Int;
			result.Value = left.GetInt() ^ right.GetInt();
			return result;
		}

		public override ContextValueType[] SupportedTypes => new[]
		{
			ContextValueType.Int,
		};
	}
}
