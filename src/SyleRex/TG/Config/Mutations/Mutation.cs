/*
 * Describes the deserialised shape of config mutations: a Mutation names a path and holds
 * segments, and each segment pairs a condition tree with the values attached to it.
 * MutationSegment evaluates its ConditionStructure with a shared ConditionEvaluator against a
 * context supplied in Init. ConditionStructure is a recursive expression node: Left, Right, Test,
 * Consequent, Alternate, Argument, Callee and Arguments point to child nodes, and ConditionType
 * decides which of them are filled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Config.Context;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Mediator.Config;

namespace SyleRex.TG.Config.Mutations
{    
    [System.Serializable]
    public class Mutation
    {
        [JsonProperty("computeMode")]
        public MutationComputeMode ComputeMode;
        
        [JsonProperty("path")]
        public string Path = string.Empty;

        [JsonProperty("name")]
        public string Name = string.Empty;
        
        [JsonProperty("segments")]
        public List<MutationSegment> Segments = new List<MutationSegment>();
    }        

    /// <summary>
    /// Dynamic evaluates on every call. Lazy caches the first result until RefreshCondition. Static
    /// evaluates once in Init and is never cleared. Init must run before CheckCondition so the
    /// context and mode are set.
    /// </summary>
    [System.Serializable]
    public class MutationSegment
    {
        /// <summary>
        /// Static, so one evaluator is shared by every segment.
        /// </summary>
        private static readonly ConditionEvaluator evaluator = new ConditionEvaluator();
        /// <summary>
        /// Null means not yet evaluated; only Static and Lazy modes fill it.
        /// </summary>
        private bool? cachedResult;
        private IContextGetter context;
        private MutationComputeMode computeMode;
        
        /// <summary>
        /// Check evaluates only SegmentCondition; this string is carried alongside the structure
        /// and is not evaluated here.
        /// </summary>
        [JsonProperty("segment")]
        public string SegmentConditionString;
        
        [JsonProperty("segmentStructure")]
        public ConditionStructure SegmentCondition;
        
        [JsonProperty("values")]
        public List<MutationValue> Values;
        
        private bool Check()
        {
            return evaluator.VerifyCondition(SegmentCondition, context);
        }

        public void RefreshCondition()
        {
            if (computeMode == MutationComputeMode.Lazy)
                cachedResult = null;
        }

        /// <summary>
        /// In Static or Lazy mode, a null cache triggers one evaluation. For example, Lazy
        /// evaluates again on the first call after RefreshCondition and then caches that new
        /// result.
        /// </summary>
        public bool CheckCondition()
        {
            if (computeMode == MutationComputeMode.Dynamic)
                return Check();
            else
            {
                if (cachedResult == null)
                    cachedResult = Check();
                
                return (bool) cachedResult;
            }
        }

        public void Init(IContextGetter context, MutationComputeMode mode)
        {
            // The mode and context are set before the Static evaluation below because Check reads
            // the context.
            computeMode = mode;
            this.context = context;

            if (computeMode == MutationComputeMode.Static)
                cachedResult = Check();
        }
    }

    [System.Serializable]
    public class ConditionStructure
    {
        [JsonProperty("type")]
        public ConditionType ConditionType;

        [JsonProperty("operator")]
        public string Operator;

        [JsonProperty("left")]
        public ConditionStructure Left;
        [JsonProperty("right")]
        public ConditionStructure Right;
        
        [JsonProperty("test")]
        public ConditionStructure Test;
        [JsonProperty("consequent")]
        public ConditionStructure Consequent;
        [JsonProperty("alternate")]
        public ConditionStructure Alternate;

        [JsonProperty("argument")]
        public ConditionStructure Argument;

        [JsonProperty("value")]
        public JToken Value;
        [JsonProperty("valueType")]
        public ContextValueType Type;
        
        [JsonProperty("name")]
        public string Name;

        [JsonProperty("object")]
        public MemberIndentifier Object;
        [JsonProperty("property")]
        public MemberIndentifier Property;
        
        [JsonProperty("callee")]
        public ConditionStructure Callee;
        [JsonProperty("arguments")]
        public ConditionStructure[] Arguments;

        /// <summary>
        /// Not read from or written to JSON.
        /// </summary>
        [JsonIgnore]
        public ContextValue Result;
    }

    public class MemberIndentifier
    {
        [JsonProperty("type")]
        public ConditionType Type;

        [JsonProperty("name")]
        public string Name;
    }

    [System.Serializable]
    public class MutationValue
    {
        [JsonProperty("path")]
        public string RelativePath;
        
        [JsonProperty("type")]
        public TGConfigDataType Type;
        
        [JsonProperty("value")]
        public object Value;
    }    
}
