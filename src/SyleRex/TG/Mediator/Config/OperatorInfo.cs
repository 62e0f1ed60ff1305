/*
 * Base types for condition operators; each operator carries its symbol and the operand types it
 * accepts. A unary operator checks the type of a ConditionStructure's Result in the base
 * ComputeResult, gets an empty ContextValue back and fills its Type and Value. Plus and minus
 * accept Int or Double and keep that type, while not accepts only Boolean.
 */
using System.Linq;
using SyleRex.TG.Config.Context;
using SyleRex.TG.Config.Mutations;

namespace SyleRex.TG.Mediator.Config
{
	public abstract class OperatorInfo
	{
		/// <summary>
		/// The operator symbol each subclass passes in, such as "+" or "!".
		/// </summary>
		public string Name;

		protected OperatorInfo(string name)
		{
			Name = name;
		}

		public abstract ContextValueType[] SupportedTypes { get; }

		public static bool IsNumericType(ContextValueType type)
		{
			return type == ContextValueType.Double || type == ContextValueType.Int;
		}
	}

	public abstract class UnaryOperatorInfo : OperatorInfo
	{
		protected UnaryOperatorInfo(string name) : base(name)
		{
		}

		/// <summary>
		/// Throws when the operand type is not in SupportedTypes, so the overriding switches need
		/// cases only for supported types.
		/// </summary>
		public virtual ContextValue ComputeResult(ConditionStructure structure)
		{
			if (!ArgInList(structure.Result.Type))
			{
				throw new System.Exception(GetType().Name + " do not support " + structure.Result.Type + " type.");
			}

			return new ContextValue();
		}

		public bool ArgInList(ContextValueType type)
		{
			return SupportedTypes.Contains(type);
		}
	}

	public class UnaryPlus : UnaryOperatorInfo
	{
		public UnaryPlus() : base("+")
		{
		}

		public override ContextValue ComputeResult(ConditionStructure structure)
		{
			// Returns the operand's value unchanged, wrapped in a new ContextValue of the same
			// type.
			var result = base.ComputeResult(structure);
			switch (structure.Result.Type)
			{
				case ContextValueType.Int:
					result.Type = ContextValueType.Int;
					result.Value = structure.Result.GetInt();
					break;
				case ContextValueType.Double:
					result.Type = ContextValueType.Double;
					result.Value = structure.Result.GetDouble();
					break;
			}

			return result;
		}

		public override ContextValueType[] SupportedTypes =>
			new[] {ContextValueType.Double, ContextValueType.Int};
	}

	public class UnaryMinus : UnaryOperatorInfo
	{
		public UnaryMinus() : base("-")
		{
		}

		public override ContextValue ComputeResult(ConditionStructure structure)
		{
			ContextValue result = base.ComputeResult(structure);
			switch (structure.Result.Type)
			{
				case ContextValueType.Int:
					result.Type = ContextValueType.Int;
					result.Value = -structure.Result.GetInt();
					break;
				case ContextValueType.Double:
					result.Type = ContextValueType.Double;
					result.Value = -structure.Result.GetDouble();
					break;
			}

			return result;
		}

		public override ContextValueType[] SupportedTypes =>
			new[] {ContextValueType.Int, ContextValueType.Double};
	}

	public class UnaryNot : UnaryOperatorInfo
	{
		public UnaryNot() : base("!")
		{
		}

		public override ContextValue ComputeResult(ConditionStructure structure)
		{
			ContextValue result = base.ComputeResult(structure);
			// Only Boolean can reach this switch, because the base call rejects every other type.
			switch (structure.Result.Type)
			{
				case ContextValueType.Boolean:
					result.Type = ContextValueType.Boolean;
					result.Value = !structure.Result.GetBool();
					break;
			}

			return result;
		}

		public override ContextValueType[] SupportedTypes =>
			new[] {ContextValueType.Boolean};
	}
}
