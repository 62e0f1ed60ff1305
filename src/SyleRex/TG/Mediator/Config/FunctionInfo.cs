/*
 * Base class for named functions in the expression language: a derived class declares its argument
 * types, and the base checks the call against them before the derived class builds the result.
 */
using SyleRex.TG.Config.Context;
using System;

namespace SyleRex.TG.Mediator.Config
{
	public abstract class FunctionInfo
	{
		public string Name;

		protected FunctionInfo(string name)
		{
			this.Name = name;
		}

		public abstract ContextValueType[] ArgumentTypes { get; }

		/// <summary>
		/// Checks the argument count first, then each argument's type in order. It returns
		/// default(ContextValue), and derived classes set Type and Value on that returned value.
		/// </summary>
		public virtual ContextValue ComputeResult(ContextValue[] arguments)
		{
			if (this.ArgumentTypes.Length != arguments.Length)
			{
				throw new Exception("Function " + this.Name + " expects " + this.ArgumentTypes.Length + " arguments, but " + arguments.Length + " were provide.");
			}
			for (var argsIndex = 0; argsIndex < arguments.Length; argsIndex++)
			{
				// Types must match exactly with no numeric widening, so an Int argument fails
				// where Double is declared.
				if (arguments[argsIndex].Type != this.ArgumentTypes[argsIndex])
				{
					throw new Exception("Function " + this.Name + " argument " + (argsIndex + 1) + " " +
					                    "must be of type " + this.ArgumentTypes[argsIndex] + ", but got " + arguments[argsIndex].Type);
				}
			}
			return default(ContextValue);
		}
	}
}
