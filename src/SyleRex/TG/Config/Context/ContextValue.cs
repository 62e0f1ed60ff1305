using System;
using System.Globalization;

namespace SyleRex.TG.Config.Context
{
	/// <summary>
	/// A typed value of a condition: a context read, a literal or an operator result.
	/// </summary>
	public struct ContextValue
	{
		public ContextValueType Type;
		public object Value;

		/// <summary>
		/// Int and Double read as a double; setting keeps an Int result an int, so Type is set first.
		/// </summary>
		public double NumberValue
		{
			get { return Convert.ToDouble(Value, CultureInfo.InvariantCulture); }
			set { Value = Type == ContextValueType.Int ? (object)(int)value : value; }
		}

		public int GetInt()
		{
			return (int)Value;
		}

		public double GetDouble()
		{
			return NumberValue;
		}

		public bool GetBool()
		{
			return (bool)Value;
		}

		/// <summary>
		/// Numbers give their invariant text, so "a" + 1 gives "a1".
		/// </summary>
		public string GetString()
		{
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}

		public DateTime GetDateTime()
		{
			return (DateTime)Value;
		}
	}
}
