// Stand-in for the ZenFulcrum embedded browser's JSONNode: a JSON value passed between the page and the program (null, bool, number, string, array or object).
using System.Collections.Generic;
using System.Globalization;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        private readonly object value;

        private readonly List<JSONNode> items;

        private readonly Dictionary<string, JSONNode> fields;

        public JSONNode()
        {
        }

        private JSONNode(object value)
        {
            this.value = value;
        }

        private JSONNode(List<JSONNode> items, Dictionary<string, JSONNode> fields)
        {
            this.items = items;
            this.fields = fields;
        }

        // A missing field or item reads as this undefined value (not null), so lookups can go on from it.
        public static JSONNode Undefined => new JSONNode();

        public int Count => items?.Count ?? fields?.Count ?? 0;

        public JSONNode this[string key]
        {
            get => fields != null && fields.TryGetValue(key, out JSONNode node) ? node : Undefined;
        }

        public JSONNode this[int index]
        {
            get => items != null && index >= 0 && index < items.Count ? items[index] : Undefined;
        }

        public static JSONNode Array(params JSONNode[] values)
        {
            return new JSONNode(new List<JSONNode>(values), null);
        }

        public static JSONNode Object(IDictionary<string, JSONNode> values)
        {
            return new JSONNode(null, new Dictionary<string, JSONNode>(values));
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(value);
        }

        public static implicit operator JSONNode(bool value)
        {
            return new JSONNode(value);
        }

        public static implicit operator JSONNode(double value)
        {
            return new JSONNode(value);
        }

        // A string, or the text of a number or bool; null for anything else.
        public static implicit operator string(JSONNode node)
        {
            switch (node?.value)
            {
                case string s:
                    return s;
                case bool b:
                    return b ? "true" : "false";
                case double d:
                    return d.ToString(CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        // JavaScript's truthiness: false for undefined, null, false, 0 and "".
        public static explicit operator bool(JSONNode node)
        {
            switch (node?.value)
            {
                case bool b:
                    return b;
                case double d:
                    return d != 0;
                case string s:
                    return s.Length > 0;
                default:
                    return !ReferenceEquals(node, null) && (node.items != null || node.fields != null);
            }
        }

        public static explicit operator double(JSONNode node)
        {
            return node?.value is double d ? d : 0;
        }
    }
}
