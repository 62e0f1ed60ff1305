/*
 * Declares the node kinds a mutation condition expression can have and the modes for computing a
 * mutation.
 */
using System;
using Newtonsoft.Json;

namespace SyleRex.TG.Config.Mutations
{
	public enum ConditionType
	{
		Compound = 0,
		Identifier = 1,
		Literal = 2,
		UnaryExpression = 3,
		BinaryExpression = 4,
		ConditionalExpression = 5,
		LogicalExpression = 6,
		ThisExpression = 7,
		ArrayExpression = 8,
		MemberExpression = 9,
		CallExpression = 10,
	}

	/// <summary>
	/// Unlike ConditionType, this enum is Serializable and its members carry lowercase JsonProperty
	/// names.
	/// </summary>
	[Serializable]
	public enum MutationComputeMode
	{
		[JsonProperty("dynamic")]
		Dynamic = 0,
		[JsonProperty("static")]
		Static = 1,
		[JsonProperty("lazy")]
		Lazy = 2,
	}
}
