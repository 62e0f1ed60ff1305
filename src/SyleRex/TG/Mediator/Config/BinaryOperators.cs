/*
 * Defines the binary operators of a configuration expression language, one class per operator
 * token passed to the base constructor. Each operator lists the operand types it accepts in
 * SupportedTypes and evaluates in ComputeResult. ComputeResult first calls the base implementation
 * to get a result value, then sets that value's Type and Value. The comparison operators reject
 * operand pairs that ArgsSame does not accept and always produce a Boolean. Arithmetic operators
 * take their result type from the base helpers NumericResultType or NumericOrStringResultType, and
 * the logical operators read both sides with GetBool.
 */
using System;
using SyleRex.TG.Config.Context;

namespace SyleRex.TG.Mediator.Config
{
	public class BinaryNotEquals : BinaryOperatorInfo
	{
		public BinaryNotEquals() : base("!=")
		{
		}

		/// <summary>
		/// Expression-bodied, so every read builds a new array; a caller that changes the returned
		/// array does not change what later reads return.
		/// </summary>
		public override ContextValueType[] SupportedTypes => new[]
		{
			ContextValueType.Int, ContextValueType.Double,
			ContextValueType.Boolean, ContextValueType.DateTime, ContextValueType.String
		};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			// Operands are checked before any comparison, so the switch below only sees pairs that
			// ArgsSame accepts.
			if (!ArgsSame(left.Type, right.Type))
			{
				throw new Exception("NotEquals do not support " + left.Type + " and " + right.Type + " type");
			}

			result.Type = ContextValueType.Boolean;
			switch (left.Type)
			{
				case ContextValueType.Int:
				// Int and Double share one branch and compare through NumberValue. The values
				// count as different only when they are further apart than DoubleTolerance, so two
				// numbers closer than that tolerance make != return false.
				case ContextValueType.Double:
					result.Value = Math.Abs(left.NumberValue - right.NumberValue) > DoubleTolerance;
					break;
				case ContextValueType.String:
					result.Value = left.GetString() != right.GetString();
					break;
				case ContextValueType.Boolean:
					result.Value = left.GetBool() != right.GetBool();
					break;
				case ContextValueType.DateTime:
					result.Value = left.GetDateTime() != right.GetDateTime();
					break;
				// Reached for any type without a case here, including types missing from
				// SupportedTypes.
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}
	}

	public class BinaryLower : BinaryOperatorInfo
	{
		public BinaryLower() : base("<")
		{
		}

		public override ContextValueType[] SupportedTypes => new[]
		{
			ContextValueType.Int, ContextValueType.Double,
			ContextValueType.DateTime, ContextValueType.String
		};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			if (!ArgsSame(left.Type, right.Type))
			{
				throw new Exception("NotEquals do not support " + left.Type + " and " + right.Type + " type");
			}

			result.Type = ContextValueType.Boolean;
			switch (left.Type)
			{
				case ContextValueType.Int:
				case ContextValueType.Double:
					// No tolerance is applied here, unlike !=, so two numbers that != reports as
					// equal can still make < true.
					result.Value = left.NumberValue < right.NumberValue;
					break;
				case ContextValueType.String:
					// CompareOrdinal orders by UTF-16 code unit values, not by culture rules, so
					// uppercase sorts before lowercase: "Z" < "a" is true because 'Z' is 90 and
					// 'a' is 97.
					result.Value = string.CompareOrdinal(left.GetString(), right.GetString()) < 0;
					break;
				case ContextValueType.DateTime:
					result.Value = left.GetDateTime() < right.GetDateTime();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}
	}

	public class BinaryBigger : BinaryOperatorInfo
	{
		public BinaryBigger() : base(">")
		{
		}

		public override ContextValueType[] SupportedTypes => new[]
		{
			ContextValueType.Int, ContextValueType.Double,
			ContextValueType.DateTime, ContextValueType.String
		};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			if (!ArgsSame(left.Type, right.Type))
			{
				throw new Exception("NotEquals do not support " + left.Type + " and " + right.Type + " type");
			}

			result.Type = ContextValueType.Boolean;
			switch (left.Type)
			{
				case ContextValueType.Int:
				case ContextValueType.Double:
					// Strict comparison on NumberValue with no tolerance, so it mirrors < with the
					// operands swapped.
					result.Value = left.NumberValue > right.NumberValue;
					break;
				case ContextValueType.String:
					result.Value = string.CompareOrdinal(left.GetString(), right.GetString()) > 0;
					break;
				case ContextValueType.DateTime:
					result.Value = left.GetDateTime() > right.GetDateTime();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}
	}

	public class BinaryBiggerOrEquals : BinaryOperatorInfo
	{
		public BinaryBiggerOrEquals() : base(">=")
		{
		}

		public override ContextValueType[] SupportedTypes => new[]
		{
			ContextValueType.Int, ContextValueType.Double,
			ContextValueType.DateTime, ContextValueType.String
		};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			if (!ArgsSame(left.Type, right.Type))
			{
				throw new Exception("NotEquals do not support " + left.Type + " and " + right.Type + " type");
			}

			result.Type = ContextValueType.Boolean;
			switch (left.Type)
			{
				case ContextValueType.Int:
				case ContextValueType.Double:
					// Exact comparison: 0.1 + 0.2 >= 0.3 is true in double arithmetic, because the
					// sum is slightly above 0.3.
					result.Value = left.NumberValue >= right.NumberValue;
					break;
				case ContextValueType.String:
					result.Value = string.CompareOrdinal(left.GetString(), right.GetString()) >= 0;
					break;
				case ContextValueType.DateTime:
					result.Value = left.GetDateTime() >= right.GetDateTime();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}
	}

	public class BinaryLowerOrEquals : BinaryOperatorInfo
	{
		public BinaryLowerOrEquals() : base("<=")
		{
		}

		public override ContextValueType[] SupportedTypes => new[]
		{
			ContextValueType.Int, ContextValueType.Double,
			ContextValueType.DateTime, ContextValueType.String
		};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			if (!ArgsSame(left.Type, right.Type))
			{
				throw new Exception("NotEquals do not support " + left.Type + " and " + right.Type + " type");
			}

			result.Type = ContextValueType.Boolean;
			switch (left.Type)
			{
				case ContextValueType.Int:
				case ContextValueType.Double:
					// Exact comparison: 0.1 + 0.2 <= 0.3 is false in double arithmetic, even
					// though != gives false for the same pair whenever DoubleTolerance exceeds
					// their tiny gap.
					result.Value = left.NumberValue <= right.NumberValue;
					break;
				case ContextValueType.String:
					// Same ordinal ordering as <, so "Z" <= "a" is true and "a" <= "Z" is false.
					result.Value = string.CompareOrdinal(left.GetString(), right.GetString()) <= 0;
					break;
				case ContextValueType.DateTime:
					result.Value = left.GetDateTime() <= right.GetDateTime();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}
	}

	public class BinaryPlus : BinaryOperatorInfo
	{
		public BinaryPlus() : base("+")
		{
		}

		public override ContextValueType[] SupportedTypes =>
			new[] {ContextValueType.Int, ContextValueType.Double, ContextValueType.String};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			// The result type decides the branch. A numeric type sums NumberValue (2 + 3 gives 5);
			// any other type concatenates the text forms of both sides ("a" + "b" gives "ab").
			result.Type = NumericOrStringResultType(left.Type, right.Type);
			if (result.Type.IsNum())
			{
				result.NumberValue = left.NumberValue + right.NumberValue;
			}
			else
			{
				// Both sides go through GetString here, so how a mixed pair is joined depends on
				// that call for each operand.
				result.Value = left.GetString() + right.GetString();
			}

			return result;
		}
	}

	public class BinaryMinus : BinaryOperatorInfo
	{
		public BinaryMinus() : base("-")
		{
		}

		public override ContextValueType[] SupportedTypes => new[] {ContextValueType.Int, ContextValueType.Double};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			// Only Int and Double are listed as supported; the base helper decides whether the
			// difference is labelled Int or Double.
			result.Type = NumericResultType(left.Type, right.Type);
			result.NumberValue = left.NumberValue - right.NumberValue;
			return result;
		}
	}

	public class BinaryMultiply : BinaryOperatorInfo
	{
		public BinaryMultiply() : base("*")
		{
		}

		public override ContextValueType[] SupportedTypes => new[] {ContextValueType.Int, ContextValueType.Double};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			result.Type = NumericResultType(left.Type, right.Type);
			// Multiplication is commutative, so the operand order here gives the same product as
			// left times right.
			result.NumberValue = right.NumberValue * left.NumberValue;
			return result;
		}
	}

	public class BinaryDivide : BinaryOperatorInfo
	{
		public BinaryDivide() : base("/")
		{
		}

		public override ContextValueType[] SupportedTypes => new[] {ContextValueType.Int, ContextValueType.Double};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			result.Type = NumericResultType(left.Type, right.Type);
			// The quotient is computed on NumberValue, and NumericResultType picks the type label
			// it carries.
			result.NumberValue = left.NumberValue / right.NumberValue;
			return result;
		}
	}

	public class BinaryDivideRemainder : BinaryOperatorInfo
	{
		public BinaryDivideRemainder() : base("%")
		{
		}

		public override ContextValueType[] SupportedTypes => new[] {ContextValueType.Int};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);
			result.Type = ContextValueType.Int;
			// C# integer remainder takes the sign of the dividend: -7 % 3 gives -1 and 7 % -3
			// gives 1. A zero right operand throws DivideByZeroException.
			result.Value = left.GetInt() % right.GetInt();
			return result;
		}
	}

	public class BinaryOr : BinaryOperatorInfo
	{
		public BinaryOr() : base("||")
		{
		}

		public override ContextValueType[] SupportedTypes => new[] {ContextValueType.Boolean};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);

			result.Type = ContextValueType.Boolean;
			// C# || short-circuits, so right.GetBool() is not called when the left side is true.
			result.Value = left.GetBool()|| right.GetBool();
			return result;
		}
	}

	public class BinaryAnd : BinaryOperatorInfo
	{
		public BinaryAnd() : base("&&")
		{
		}

		public override ContextValueType[] SupportedTypes => new[] {ContextValueType.Boolean};

		public override ContextValue ComputeResult(ContextValue left, ContextValue right)
		{
			var result = base.ComputeResult(right, left);

			result.Type = ContextValueType.Boolean;
			// C# && short-circuits, so right.GetBool() is not called when the left side is false.
			result.Value = left.GetBool()&& right.GetBool();
			return result;
		}
	}
}
