/*
 * Evaluates a parsed condition tree to a boolean. VerifyCondition runs the recursive Compute,
 * which fills each node's Result from the leaves up: literals from their JSON value, member
 * expressions from the context getter by the node's Name, and operators and functions by matching
 * Name in fixed lists. Any unsupported node kind, unknown operator or function, or type mismatch
 * throws; VerifyCondition logs the message and returns false, as it also does when the root is not
 * boolean. Results are stored on the nodes, so evaluating the same tree again overwrites them.
 */
using SyleRex.TG.Config.Context;
using SyleRex.TG.Config.Mutations;
using SyleRex.TG.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleRex.TG.Mediator.Config
{
    public class ConditionEvaluator
    {
        /// <summary>
        /// Looked up by Name with List.Find, so the first entry with a matching Name is used.
        /// </summary>
        private List<UnaryOperatorInfo> unaryOperators = new List<UnaryOperatorInfo>()
        {
            new UnaryMinus(),
            new UnaryPlus(),
            new UnaryNot()
        };
        private List<BinaryOperatorInfo> binaryOperators = new List<BinaryOperatorInfo>()
        {
            new BinaryXor(),
            new BinaryEquals(),
            new BinaryNotEquals(),
            new BinaryBigger(),
            new BinaryBiggerOrEquals(),
            new BinaryLower(),
            new BinaryLowerOrEquals(),
            new BinaryPlus(),
            new BinaryMinus(),
            new BinaryMultiply(),
            new BinaryDivide(),
            new BinaryDivideRemainder()
        };
        /// <summary>
        /// Only LogicalExpression nodes search this list, and BinaryExpression nodes search only
        /// binaryOperators, so an operator name works only under the node kind whose list holds it.
        /// </summary>
        private List<BinaryOperatorInfo> logicalOperators = new List<BinaryOperatorInfo>()
        {
            new BinaryOr(),
            new BinaryAnd()
        };
        /// <summary>
        /// A CallExpression's callee Name must match one of these entries.
        /// </summary>
        private List<FunctionInfo> functions = new List<FunctionInfo>()
        {
            new DayOfYearFunc(),
            new DayOfWeekFunc(),
            new MonthFunc(),
            new YearFunc(),
            new NowFunc(),
            new ParseTimeFunc(),
            new ParseIntFunc(),
            new ParseDoubleFunc(),
            new ParseBoolFunc(),
            new StartsWithFunc(),
            new EndsWithFunc(),
            new ContainsFunc(),
            new LowerFunc(),
            new UpperFunc()
        };
        public ConditionEvaluator()
        {

        }
        /// <summary>
        /// Fills node.Result by first computing the child nodes, then applying the operator,
        /// function or context lookup to their results.
        /// </summary>
        private void Compute(ConditionStructure node, IContextGetter context)
        {
            switch (node.ConditionType)
            {
                case ConditionType.Compound:
                    {
                        throw new Exception("Compound operators are not supported");
                    }
                case ConditionType.Identifier:
                    {
                        throw new Exception("'Identifier is unknown.");
                    }
                case ConditionType.Literal:
                    {
                        // The result type comes from node.Type and the value is converted from the
                        // JSON token; for a type outside these five cases only Type is set and
                        // Value is left as it was.
                        node.Result.Type = node.Type;
                        switch (node.Type)
                        {
                            case ContextValueType.Int:
                                node.Result.Value = node.Value.Value<int>();
                                break;
                            case ContextValueType.Double:
                                node.Result.Value = node.Value.Value<double>();
                                break;
                            case ContextValueType.String:
                                node.Result.Value = node.Value.Value<string>();
                                break;
                            case ContextValueType.Boolean:
                                node.Result.Value = node.Value.Value<bool>();
                                break;
                            case ContextValueType.DateTime:
                                node.Result.Value = node.Value.Value<DateTime>();
                                break;
                        }
                        break;
                    }
                case ConditionType.UnaryExpression:
                    {
                        Compute(node.Argument, context);
                        UnaryOperatorInfo unaryOperatorInfo = unaryOperators.Find(o => o.Name == node.Operator);
                        if (unaryOperatorInfo == null)
                        {
                            throw new Exception("Unary operator \"" + node.Operator + "\" does not support");
                        }
                        // The operator receives the argument node itself rather than its Result.
                        node.Result = unaryOperatorInfo.ComputeResult(node.Argument);
                        break;
                    }
                case ConditionType.BinaryExpression:
                    {
                        Compute(node.Left, context);
                        Compute(node.Right, context);
                        BinaryOperatorInfo binaryOperatorInfo = binaryOperators.Find(o => o.Name == node.Operator);
                        if (binaryOperatorInfo == null)
                        {
                            throw new Exception("Binary operator \"" + node.Operator + "\" does not support");
                        }
                        node.Result = binaryOperatorInfo.ComputeResult(node.Left.Result, node.Right.Result);
                        break;
                    }
                case ConditionType.ConditionalExpression:
                    {
                        // All three branches are computed before the test is read, so an error in
                        // the branch not taken still fails the whole condition.
                        Compute(node.Test, context);
                        Compute(node.Consequent, context);
                        Compute(node.Alternate, context);
                        if (node.Test.Result.Type != ContextValueType.Boolean)
                        {
                            throw new Exception("Conditional expression must be of boolean type");
                        }
                        if (node.Consequent.Result.Type != node.Alternate.Result.Type)
                        {
                            throw new Exception("Conditional expression consequent and alternate results must be of the same type. Currently \"" + node.Consequent.Result.Type + "\" and \"" + node.Alternate.Result.Type + "\"");
                        }
                        // Both branches must have the same type, so the node's result type does
                        // not depend on the test.
                        node.Result = node.Test.Result.GetBool() ? node.Consequent.Result : node.Alternate.Result;
                        break;
                    }
                case ConditionType.LogicalExpression:
                    {
                        // Both sides are always computed, so there is no short-circuit: a failing
                        // right side fails the condition even when the left side decides it.
                        Compute(node.Left, context);
                        Compute(node.Right, context);
                        BinaryOperatorInfo binaryOperatorInfo = logicalOperators.Find(o => o.Name == node.Operator);
                        if (binaryOperatorInfo == null)
                        {
                            throw new Exception("Logical operator \"" + node.Operator + "\" does not support");
                        }
                        node.Result = binaryOperatorInfo.ComputeResult(node.Left.Result, node.Right.Result);
                        break;
                    }
                case ConditionType.ThisExpression:
                    {
                        throw new Exception("This expression does not support");
                    }
                case ConditionType.ArrayExpression:
                    {
                        throw new Exception("Array expression does not support");
                    }
                case ConditionType.MemberExpression:
                    {
                        // After this shape check, the value is fetched from the context by
                        // node.Name; for example, a node typed Int whose context value is a String
                        // throws below.
                        if (node.Object == null || node.Object.Type != ConditionType.Identifier || node.Property == null || node.Property.Type != ConditionType.Identifier)
                        {
                            throw new Exception("Member expressions object and property must be identifiers. e.g. a.b");
                        }
                        ContextValue contextValue = context.GetContext(node.Name);
                        if (contextValue.Type != node.Type)
                        {
                            throw new Exception(node.Name + " has a type \"" + contextValue.Type + "\". But member expressions is \"" + node.Type + "\".");
                        }
                        node.Result = contextValue;
                        break;
                    }
                case ConditionType.CallExpression:
                    {
                        if (node.Callee == null)
                        {
                            throw new Exception("Call expressions must have a valid callee function.");
                        }
                        if (node.Callee.ConditionType != ConditionType.Identifier)
                        {
                            throw new Exception("Call expressions must have a function type - IdentifierMethod. But got " + node.Callee.ConditionType);
                        }
                        FunctionInfo functionInfo = functions.Find(f => f.Name == node.Callee.Name);
                        if (functionInfo == null)
                        {
                            throw new Exception("Call expressions must be a known function. " + node.Callee.Name + " is unknown.");
                        }
                        // Arguments are computed in order and their results passed in the same
                        // order.
                        foreach (ConditionStructure arg in node.Arguments)
                        {
                            Compute(arg, context);
                        }
                        ContextValue[] args = node.Arguments.Select(arg => arg.Result).ToArray();
                        node.Result = functionInfo.ComputeResult(args);
                        break;
                    }
            }
        }
        /// <summary>
        /// Any exception during evaluation is logged and yields false. For example, a tree for "1 +
        /// 2" computes an Int at the root, which throws and returns false.
        /// </summary>
        public bool VerifyCondition(ConditionStructure condition, IContextGetter context)
        {
            try
            {
                Compute(condition, context);
                if (condition.Result.Type != ContextValueType.Boolean)
                {
                    throw new Exception("Expression resulting type must be boolean.Currently \"" + condition.Result.Type + "\"");
                }
                return condition.Result.GetBool();
            }
            catch (Exception e)
            {
                ProtocolPolicy.LogError(e.Message);
                return false;
            }
        }
    }
}
