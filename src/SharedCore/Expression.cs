/*
 * Evaluates NCalc expression strings to a float, double, int or boolean result. Caller variables
 * are copied into the expression's parameters, and custom function calls are routed through
 * EvaluateExpression. Empty input and any evaluation error both yield zero, with the error logged
 * to the Unity console, so a failure looks the same as a real zero. Functions the built-in handler
 * does not recognise go to the shared static CustomEvaluateExpression hook, if one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NCalc;
using EVDEFEN;
using UnityEngine;

namespace SharedCore
{
    public class Expression
    {
        public static float Calculate(string expressionString, Dictionary<string, object> variables = null)
        {
            if (string.IsNullOrEmpty(expressionString))
            {
                return 0f;
            }

            var expression = new NCalc.Expression(expressionString);
            SetExpressionParameters(expression, variables);
            expression.EvaluateFunction += EvaluateExpression;

            try
            {
                return Convert.ToSingle(expression.Evaluate());
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to evaluate float expression:\n" + expressionString + "\n" + ex);
                return 0f;
            }
        }

        public static double CalculateDouble(string expressionString, Dictionary<string, object> variables = null)
        {
            if (string.IsNullOrEmpty(expressionString))
            {
                return 0d;
            }

            var expression = new NCalc.Expression(expressionString);
            SetExpressionParameters(expression, variables);
            expression.EvaluateFunction += EvaluateExpression;

            try
            {
                return Convert.ToDouble(expression.Evaluate());
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to evaluate double expression:\n" + expressionString + "\n" + ex);
                return 0d;
            }
        }

        public static int CalculateInt(string expressionString, Dictionary<string, object> variables = null)
        {
            if (string.IsNullOrEmpty(expressionString))
            {
                return 0;
            }

            var expression = new NCalc.Expression(expressionString);
            SetExpressionParameters(expression, variables);
            expression.EvaluateFunction += EvaluateExpression;

            try
            {
                return Convert.ToInt32(expression.Evaluate());
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to evaluate int expression:\n" + expressionString + "\n" + ex);
                return 0;
            }
        }

        /// <summary>
        /// A comparison evaluates to a bool, which Convert.ToInt32 maps to 1 or 0, so "hp &gt; 10"
        /// works here. Any number that rounds to non-zero counts as true, so 0.4 rounds to 0 and
        /// reads as false.
        /// </summary>
        public static bool Predicate(string expressionString, Dictionary<string, object> variables = null)
        {
            int val = CalculateInt(expressionString, variables);
            return val != 0;
        }

        /// <summary>
        /// This hook is static and shared by every evaluation, so one assignment affects all
        /// callers. It receives any function name the built-in cases did not handle, including
        /// known names called with the wrong number of arguments.
        /// </summary>
        public static Action<string, FunctionArgs> CustomEvaluateExpression;

        private static void EvaluateExpression(string name, FunctionArgs args)
        {
            if (name == "rand" || name == "random")
            {
                // Parameters are read in reverse order. rand(10) gives a value in 0..10, and
                // rand(10, 2) calls Range(2, 10), so the first argument is the upper bound.
                float min = args.Parameters.Length >= 2 ? Convert.ToSingle(args.Parameters[1].Evaluate()) : 0f;
                float max = args.Parameters.Length >= 1 ? Convert.ToSingle(args.Parameters[0].Evaluate()) : 1f;
                args.Result = UnityEngine.Random.Range(min, max);
            }
            else if ((name == "float" || name == "number") && args.Parameters.Length == 1)
            {
                args.Result = Convert.ToSingle(args.Parameters[0].Evaluate());
            }
            else if (name == "date_sandwich" && args.Parameters.Length == 3)
            {
                DateTime item = TimeUtils.parseIso(args.Parameters[0].Evaluate().ToString());
                DateTime dateTime = TimeUtils.parseIso(args.Parameters[1].Evaluate().ToString());
                DateTime item2 = TimeUtils.parseIso(args.Parameters[2].Evaluate().ToString());
                // True when the second date lies between the first and third dates, with both
                // bounds inclusive.
                args.Result = dateTime >= item && dateTime <= item2;
            }
            else if ((name == "date_difference_days" || name == "date_difference_seconds") && args.Parameters.Length == 2)
            {
                DateTime dt = TimeUtils.parseIso(args.Parameters[0].Evaluate().ToString());
                DateTime dt2 = TimeUtils.parseIso(args.Parameters[1].Evaluate().ToString());
                // The second date is subtracted from the first, so the result is positive when the
                // first date is later. For example, dates 36 hours apart give 1.5 days or 129600
                // seconds.
                args.Result = ((name == "date_difference_days") ? (dt - dt2).TotalDays : (dt - dt2).TotalSeconds);
            }
            else if (Expression.CustomEvaluateExpression != null)
            {
                Expression.CustomEvaluateExpression(name, args);
            }
        }

        private static void SetExpressionParameters(NCalc.Expression expression, Dictionary<string, object> variables)
        {
            if (variables != null)
            {
                // Copies the entries into a new dictionary, so later changes to the caller's
                // dictionary do not reach this expression.
                expression.Parameters = variables.ToDictionary(kp => kp.Key, kp => kp.Value);
            }
        }
    }
}
