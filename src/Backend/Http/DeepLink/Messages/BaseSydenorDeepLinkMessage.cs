/*
 * Base for deep link messages: the constructor accepts a Uri only when its scheme is "com.sydenor"
 * and its host equals the host the subclass requires, and it throws ArgumentException otherwise.
 * Subclasses read query values through GetInt, which parses the Uri's query into a dictionary with
 * ParseParametersFromUri and ParseParametersString and then converts one value via
 * TryGetParameterAsInt. Parsing also stores the "uuid" query value in UuId as a side effect, so
 * UuId stays null until some query parse has run.
 */
using Sydenor.Backend.Http.DeepLink.Resolver;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public abstract class BaseSydenorDeepLinkMessage : IDeepLinkMessage
    {
        public const string SydenorUriScheme = "com.sydenor";

        private const string UuIdQueryParamName = "uuid";
        
        public string UriHost { get; }
        public string UriScheme { get; }
        public string UuId { get; private set; }
        public Uri OriginalUri { get; }

        protected BaseSydenorDeepLinkMessage(string requiredHost, Uri uri)
        {
            UriHost = requiredHost;
            UriScheme = SydenorUriScheme;
            OriginalUri = uri ?? throw new ArgumentNullException(nameof(uri));

            if (UriScheme != OriginalUri.Scheme)
            {
                throw new ArgumentException("Wrong Uri scheme");
            }

            if (UriHost != OriginalUri.Host)
            {
                throw new ArgumentException("Wrong Uri Host");
            }
        }

        /// <summary>
        /// This method will set kvp[name].value to a "result" if kvp was found
        /// </summary>
        /// <param name="parameters">Kvp</param>
        /// <param name="name">Look for kvp with key = name</param>
        /// <param name="result">result is null if no kvp, or found kvp.value</param>
        /// <returns>Found or not kvp with key</returns>
        protected static bool TryGetParameter(Dictionary<string, string> parameters, string name, out string result)
        {
            if (parameters == null)
            {
                result = null;
                return false;
            }

            string value;
            if (!parameters.TryGetValue(name, out value))
            {
                result = null;
                return false;
            }
            
            // A key present with an empty or whitespace value, such as "a=" or "a= ", counts as
            // missing.
            if (string.IsNullOrWhiteSpace(value))
            {
                result = null;
                return false;
            }

            result = value;
            return true;
        }
        
        protected static bool TryGetParameterAsInt(Dictionary<string, string> parameters, string name, out int result)
        {
            // Example: "count=12" yields true and 12. "count=abc" hits the parameterless
            // ValueCreatorResult, whose ValueCreated is false, so the method returns false with
            // result 0.
            return TryGetParameter(parameters, name, s =>
            {
                int resultInt;
                if (int.TryParse(s, out resultInt))
                {
                    return new ValueCreatorResult<int>(resultInt);
                }

                return new ValueCreatorResult<int>();
            }, out result);
        }

        /// <summary>
        /// Example of parameters file format array(Kvp):<br/>
        /// ?par1=val1&par2=val2&par3=true
        /// </summary>
        /// <param name="uri">Sydenor uri</param>
        /// <returns>Kvp array of params</returns>
        protected Dictionary<string, string> ParseParametersFromUri(Uri uri)
        {
            var pathAndQueryString = uri.PathAndQuery;

            var queryStartIndex = pathAndQueryString.IndexOf('?');

            //no ? -> no query string.
            if (queryStartIndex == -1)
            {
                return null;
            }

            var query = pathAndQueryString.Substring(queryStartIndex + 1);
            return ParseParametersString(query);
        }

        protected int GetInt(string paramName)
        {
            int result;
            // The query is reparsed on every call. A missing key, a blank value and a non-numeric
            // value all produce the same ArgumentException.
            if (!TryGetParameterAsInt(ParseParametersFromUri(OriginalUri), paramName, out result))
            {
                throw new ArgumentException(
                    "Cannot process deeplink: '" + OriginalUri.Host + "'. Missing parameter: '" + paramName +
                    "' in the url: " + OriginalUri.OriginalString);
            }

            return result;
        }
        
        private Dictionary<string, string> ParseParametersString(string parametersString)
        {
            // Null, empty or a lone "?" give null rather than an empty dictionary, and
            // TryGetParameter treats null as "not found".
            if (parametersString == null || parametersString.Length == 0 || 
                (parametersString.Length == 1 && parametersString[0] == '?'))
            {
                return null;
            }
            
            System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            var result = new Dictionary<string, string>();

            int kvStartIndex = 0;
            int kvEndIndex = parametersString.Length;
            // A second leading '?' is skipped here, since ParseParametersFromUri already removed
            // the first.
            int queryBegin = parametersString[kvStartIndex] == '?' ? 1 : 0;

            string uuIdValue;
            
            // Each pass consumes one key=value pair and moves queryBegin past its '&' or past the
            // end. Trace for "a=1&b=2": the first scan sets keyValueSeparator to 2 and kvEndByAnd
            // to 3, giving key "a", value "1" and queryBegin 4. The second scan finds '=' at 5 and
            // no '&', giving key "b", value "2" and queryBegin 8, which ends the loop.
            while (queryBegin < kvEndIndex)
            {
                int keyValueSeparator = -1;
                int kvEndByAnd = -1;
                
                // First look for '=' in the query string
                for (int j = queryBegin; j < kvEndIndex; j++)
                {
                    if (keyValueSeparator == -1)
                    {
                        if (parametersString[j] == '=')
                        {
                            // Stop with the =
                            keyValueSeparator = j + 1;
                        }
                    }
                    else if (parametersString[j] == '&')
                    {
                        // Stop with the param
                        kvEndByAnd = j;
                        break;
                    }
                }

                string key;
                string value = null;
                
                // '=' is not found
                if (keyValueSeparator == -1)
                {
                    // With no '=' in the rest of the string, all of it becomes one key with a null
                    // value and the loop ends; "flag" yields {"flag": null}.
                    key = UnityWebRequest.UnEscapeURL(parametersString.Substring(queryBegin, kvEndIndex - queryBegin),
                        encoding);
                    queryBegin = kvEndIndex + 1;
                }
                else
                {
                    key = UnityWebRequest.UnEscapeURL(
                        parametersString.Substring(queryBegin, keyValueSeparator - queryBegin - 1),
                        encoding);
                    
                    if (kvEndByAnd == -1)
                    {
                        //if there is no more & in the string - this is the end
                        value = UnityWebRequest.UnEscapeURL(
                            parametersString.Substring(keyValueSeparator, kvEndIndex - keyValueSeparator),
                            encoding);
                        queryBegin = kvEndIndex + 1;
                    }
                    else
                    {
                        //if there are more kv, separate them by &
                        value = UnityWebRequest.UnEscapeURL(
                            parametersString.Substring(keyValueSeparator, kvEndByAnd - keyValueSeparator),
                            encoding);
                        queryBegin = kvEndByAnd + 1;
                    }
                }

                // Blank keys, such as the empty one in "=5", are dropped. Dictionary.Add throws
                // ArgumentException when a key repeats, as in "a=1&a=2".
                if (!string.IsNullOrWhiteSpace(key))
                {
                    result.Add(key, value);
                }
            }

            if (result.TryGetValue(UuIdQueryParamName, out uuIdValue))
            {
                UuId = uuIdValue;
            }

            return result;
        }

        /// <summary>
        /// Combines the string lookup with a converter, whose ValueCreated flag decides the return
        /// value. value is default(T) when the key is missing or blank, and otherwise whatever the
        /// converter produced.
        /// </summary>
        private static bool TryGetParameter<T>(Dictionary<string, string> parameters, string name, Func<string, ValueCreatorResult<T>> creator, out T value) where T : struct
        {
            string text;
            if (TryGetParameter(parameters, name, out text))
            {
                var created = creator(text);
                value = created.Value;
                return created.ValueCreated;
            }

            value = default(T);
            return false;
        }
        
        /// <summary>
        /// default(ValueCreatorResult&lt;T&gt;) has ValueCreated false and Value default(T), which
        /// is how converters report failure; only the one-argument constructor sets ValueCreated.
        /// </summary>
        private struct ValueCreatorResult<T> where T : struct
        {
            public bool ValueCreated { get; }

            public T Value { get; }

            public ValueCreatorResult(T value)
            {
                Value = value;
                ValueCreated = true;
            }
        }
    }
}
