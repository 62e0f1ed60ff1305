/*
 * Implements the built-in expression functions for dates, parsing and strings. Each class passes
 * its call name to the base constructor and declares its argument types. Each class calls the base
 * ComputeResult first, which throws on a wrong argument count or type. Only then does it read the
 * arguments with GetDateTime or GetString and set the result type and value. The file ends with
 * IsNum, the numeric-type test used by the arithmetic operators.
 */
using System;
using SyleRex.TG.Config.Context;

namespace SyleRex.TG.Mediator.Config
{
	public class DayOfYearFunc: FunctionInfo
	{
		/// <summary>
		/// Registered under the name "Day" but returns DayOfYear, which runs from 1 to 365, or 366
		/// in leap years.
		/// </summary>
		public DayOfYearFunc() : base("Day")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.DateTime };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetDateTime();
			result.Type = ContextValueType.Int;
			result.Value = source.DayOfYear;
			return result;
		}
	}

	public class DayOfWeekFunc : FunctionInfo
	{
		public DayOfWeekFunc() : base("DayOfWeek")
		{
		}

		public override ContextValueType[] ArgumentTypes => new[] { ContextValueType.DateTime };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetDateTime();
			result.Type = ContextValueType.Int;
			// The enum cast gives 0 for Sunday through 6 for Saturday.
			result.Value = (int)source.DayOfWeek;
			return result;
		}
	}

	public class MonthFunc: FunctionInfo
	{
		public MonthFunc() : base("Month")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.DateTime };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetDateTime();
			result.Type = ContextValueType.Int;
			// DateTime.Month runs from 1 to 12.
			result.Value = source.Month;
			return result;
		}
	}

	public class YearFunc: FunctionInfo
	{
		public YearFunc() : base("Year")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.DateTime };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetDateTime();
			result.Type = ContextValueType.Int;
			result.Value = source.Year;
			return result;
		}
	}

	public class NowFunc: FunctionInfo
	{
		public NowFunc() : base("Now")
		{
		}

		/// <summary>
		/// An empty array, so the base check accepts only a call with zero arguments.
		/// </summary>
		public override ContextValueType[] ArgumentTypes => new ContextValueType[0];

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			result.Type = ContextValueType.DateTime;
			// DateTime.Now is local time, so two evaluations return different values and the
			// result depends on the machine's time zone.
			result.Value = DateTime.Now;
			return result;
		}
	}

	public class ParseTimeFunc: FunctionInfo
	{
		public ParseTimeFunc() : base("ParseTime")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			result.Type = ContextValueType.DateTime;
			// DateTime.Parse uses the current culture and throws FormatException on text it cannot
			// read, so "03/04/2020" can parse as March or April depending on the culture.
			result.Value = DateTime.Parse(source);
			return result;
		}
	}

	public class ParseIntFunc: FunctionInfo
	{
		public ParseIntFunc() : base("ParseInt")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			result.Type = ContextValueType.Int;
			// int.Parse uses the current culture, throws FormatException on text that is not a
			// number, and throws OverflowException outside the Int32 range.
			result.Value = int.Parse(source);
			return result;
		}
	}

	public class ParseDoubleFunc: FunctionInfo
	{
		public ParseDoubleFunc() : base("ParseDouble")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			result.Type = ContextValueType.Double;
			// double.Parse uses the current culture, so the decimal separator it accepts follows
			// that culture; "1.5" may fail or read differently where the separator is a comma.
			result.Value = double.Parse(source);
			return result;
		}
	}

	public class ParseBoolFunc: FunctionInfo
	{
		public ParseBoolFunc() : base("ParseBool")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			result.Type = ContextValueType.Boolean;
			// bool.Parse accepts only "true" or "false", ignoring case and surrounding white
			// space, and throws FormatException for anything else, including "1" or "yes".
			result.Value = bool.Parse(source);
			return result;
		}
	}

	public class StartsWithFunc: FunctionInfo
	{
		public StartsWithFunc() : base("StartsWith")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.String, ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			var subString = arguments[1].GetString();
			result.Type = ContextValueType.Boolean;
			// String.StartsWith(string) compares using the current culture, not ordinally.
			result.Value = source.StartsWith(subString);
			return result;
		}
	}

	public class EndsWithFunc: FunctionInfo
	{
		public EndsWithFunc() : base("EndsWith")
		{
		}

		public override ContextValueType[] ArgumentTypes => new [] { ContextValueType.String, ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			var subString = arguments[1].GetString();
			result.Type = ContextValueType.Boolean;
			// String.EndsWith(string) compares using the current culture, like StartsWith above.
			result.Value = source.EndsWith(subString);
			return result;
		}
	}

	public class ContainsFunc : FunctionInfo
	{
		public ContainsFunc() : base("Contains")
		{
		}

		public override ContextValueType[] ArgumentTypes => new[] { ContextValueType.String, ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			var subString = arguments[1].GetString();
			result.Type = ContextValueType.Boolean;
			// String.Contains(string) compares ordinally and is case-sensitive, unlike StartsWith
			// and EndsWith above. An empty substring returns true.
			result.Value = source.Contains(subString);
			return result;
		}
	}

	public class LowerFunc : FunctionInfo
	{
		public LowerFunc() : base("Lower")
		{
		}

		public override ContextValueType[] ArgumentTypes => new[] { ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			result.Type = ContextValueType.String;
			// ToLower uses the current culture's casing rules.
			result.Value = source.ToLower();
			return result;
		}
	}

	public class UpperFunc : FunctionInfo
	{
		public UpperFunc() : base("Upper")
		{
		}

		public override ContextValueType[] ArgumentTypes => new[] { ContextValueType.String };

		public override ContextValue ComputeResult(ContextValue[] arguments)
		{
			var result = base.ComputeResult(arguments);
			var source = arguments[0].GetString();
			result.Type = ContextValueType.String;
			// ToUpper uses the current culture's casing rules.
			result.Value = source.ToUpper();
			return result;
		}
	}

	public static class ConditionTypeExtension
	{
		public static bool IsNum(this ContextValueType type)
		{
			// Only Double and Int count as numeric; String, Boolean and DateTime return false.
			return type == ContextValueType.Double || type == ContextValueType.Int;
		}
	}
}
