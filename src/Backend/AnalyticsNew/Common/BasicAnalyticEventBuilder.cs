/*
 * Accumulates parameters for one analytic event and produces a snapshot of it on Build. Fixed
 * values are written straight into the wrapped event's parameter map. Delegate parameters are kept
 * aside and evaluated only at Build time, when their results are also written into the map before
 * it is cloned. The keys present at construction are remembered, so Clear can return the event to
 * that starting set and HasCustomParams can tell whether anything was added.
 */
#define NLOG_ALL
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew.Model;

using PeldaRia.Logging;
namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class BasicAnalyticEventBuilder : IAnalyticEventBuilder
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly AnalyticEvent analyticEvent;
        /// <summary>
        /// Keys the event had on arrival; Clear uses them and HasCustomParams counts against them.
        /// </summary>
        private readonly List<string>  initParams;

        private readonly Dictionary<string, Func<object>> funcParams;

        public BasicAnalyticEventBuilder(AnalyticEvent analyticEvent)
        {
            this.analyticEvent = analyticEvent;
            this.initParams    = analyticEvent.Parameters.Keys.ToList();
            this.funcParams    = new Dictionary<string, Func<object>>();
        }


        public IAnalyticEventBuilder WithParameterValue(string pName, string value) => WithParameterValueInternal(pName, value);

        public IAnalyticEventBuilder WithParameterValue(string pName, double? value) => WithParameterValueInternal(pName, value);

        public IAnalyticEventBuilder WithParameterValue(string pName, int? value) => WithParameterValueInternal(pName, value);

        public IAnalyticEventBuilder WithParameterValue(string pName, bool? value) => WithParameterValueInternal(pName, value);

        public IAnalyticEventBuilder WithEmptyParameter(string pName) => WithParameterValue(pName, string.Empty);

        public IAnalyticEventBuilder WithFuncParameter(string pName, Func<object> fnc)
        {
            // Dictionary.Add throws ArgumentException if the same name is registered twice before
            // Clear.
            funcParams.Add(pName, fnc);
            return this;
        }

        public int ParamsCount => analyticEvent.Parameters.Count + funcParams.Count;
        
        /// <summary>
        /// Example: an event created with 3 keys that then gains one new value and one delegate
        /// counts 4 + 1 = 5, which exceeds 3, so this is true.
        /// </summary>
        public bool HasCustomParams => ParamsCount > initParams.Count;
        
        public bool ContainParams(params string[] paramNames)
        {
            return analyticEvent.Parameters.Any(i => paramNames.Contains(i.Key)) || 
                   funcParams.Any(p => paramNames.Contains(p.Key));
        }

        public bool ContainsAndHasValue(string paramName)
        {
            // For delegate entries only the delegate itself is checked for null; what it would
            // return is not evaluated here.
            return analyticEvent.Parameters.Any(i => i.Key == paramName && i.Value is not null) || 
                   funcParams.Any(p => p.Key == paramName && p.Value is not null);
        }
        

        public AnalyticEvent Build()
        {
            if (!HasFuncData)
                return analyticEvent.Clone();

            var funcData = GetFuncData();

            // Results are written into the wrapped event itself, so they stay in its parameters
            // until Clear. A key whose delegate throws keeps any value written by an earlier
            // Build.
            foreach (var data in  funcData)
                analyticEvent.Parameters[data.Key] = data.Value;

            return analyticEvent.Clone();
        }

        public void Clear()
        {
            analyticEvent.Clear(initParams);
            funcParams.Clear();
        }

        private  bool HasFuncData => funcParams.Count > 0;

        private Dictionary<string, object> GetFuncData()
        {
            var result = new Dictionary<string, object>();

            foreach (var fn in funcParams)
            {
                // A null delegate yields a null parameter. A delegate that throws is logged, and
                // its key is left out of the result.
                if (fn.Value is null)
                    result.Add(fn.Key, null);
                else
                {
                    try
                    {
                        result.Add(fn.Key, fn.Value());
                    }
                    catch (Exception e)
                    {
                        Log.Warn(e, "Item with key: "+fn.Key+" can not be resolved by fnc");
                    }
                }
            }

            return result;
        }

        private IAnalyticEventBuilder WithParameterValueInternal(string pName, object value)
        {
            analyticEvent.Parameters[pName] = value;
            return this;
        }
    }
}
