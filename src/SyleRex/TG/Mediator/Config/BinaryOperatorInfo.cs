/*
 * Base for two-operand operators. Subclasses call ComputeResult here first, which checks both
 * operand types against their SupportedTypes and returns an empty ContextValue for them to fill
 * with a Type and Value. The helpers pick result types for mixed numeric and string operands.
 */
using System;
using System.Linq;
using SyleRex.TG.Config.Context;
using SyleRex.TG.Config.Mutations;

namespace SyleRex.TG.Mediator.Config
{
	public abstract class BinaryOperatorInfo : OperatorInfo
	{
		/// <summary>
		/// Absolute tolerance of 1e-6 used when numbers are compared for equality.
		/// </summary>
		protected const double DoubleTolerance = 0.000001;

		protected BinaryOperatorInfo(string name) : base(name)
		{
		}

		public virtual ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			if (!ArgsInList(left.Type, right.Type))
			{
				throw new System.Exception(GetType().Name + " do not support " + left.Type + " and " +
				                           right.Type + " type.");
			}

			return new ContextValue();
		}

		/// <summary>
		/// Gives Double if either side is Double, otherwise Int: Int with Double gives Double, and
		/// any pair without a Double gives Int, whether numeric or not.
		/// </summary>
		public ContextValueType NumericResultType(ContextValueType left, ContextValueType right)
		{
			return left == ContextValueType.Double || right == ContextValueType.Double
				? ContextValueType.Double
				: ContextValueType.Int;
		}

		public ContextValueType NumericOrStringResultType(ContextValueType left, ContextValueType right)
		{
			return left == ContextValueType.String || right == ContextValueType.String
				? ContextValueType.String
				: NumericResultType(left, right);
		}

		public bool ArgsSame(ContextValueType left, ContextValueType right)
		{
			if (left == right)
			{
				return true;
			}

			// Int and Double count as the same kind in either order.
			if ((right == ContextValueType.Int || right == ContextValueType.Double) &&
			    (left == ContextValueType.Double || left == ContextValueType.Int))
			{
				return true;
			}

			return false;
		}

		public bool ArgsInList(ContextValueType left, ContextValueType right)
		{
			return SupportedTypes.Contains(left) && SupportedTypes.Contains(right);
		}

		public bool ArgsSameAndInList(ContextValueType left, ContextValueType right)
		{
			return ArgsSame(left, right) && ArgsInList(left, right);
		}
	}
}
