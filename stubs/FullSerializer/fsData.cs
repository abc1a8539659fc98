// Stand-in for FullSerializer: the JSON document model (fsData), its parser and printer, fsResult and attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace FullSerializer
{
    public sealed class fsData
    {
        private readonly object m_Value;

        public fsData() { }
        public fsData(bool value) { m_Value = value; }
        public fsData(long value) { m_Value = value; }
        public fsData(double value) { m_Value = value; }
        public fsData(string value) { m_Value = value; }
        public fsData(List<fsData> list) { m_Value = list; }
        public fsData(Dictionary<string, fsData> dict) { m_Value = dict; }

        public bool IsNull => m_Value == null;
        public bool IsBool => m_Value is bool;
        public bool IsInt64 => m_Value is long;
        public bool IsDouble => m_Value is double;
        public bool IsString => m_Value is string;
        public bool IsList => m_Value is List<fsData>;
        public bool IsDictionary => m_Value is Dictionary<string, fsData>;

        public bool AsBool => (bool)m_Value;
        /// <summary>
        /// A double is truncated to long here, and AsDouble below widens a long. FullSerializer's
        /// fsData throws instead when the stored value is not already of the asked type.
        /// </summary>
        public long AsInt64 => m_Value is double d ? (long)d : (long)m_Value;
        public double AsDouble => m_Value is long l ? l : (double)m_Value;
        public string AsString => (string)m_Value;
        public List<fsData> AsList => (List<fsData>)m_Value;
        public Dictionary<string, fsData> AsDictionary => (Dictionary<string, fsData>)m_Value;

        internal object RawValue => m_Value;

        public override string ToString() => fsJsonPrinter.CompressedJson(this);
    }

    public struct fsResult
    {
        private readonly bool m_Success;
        private readonly List<string> m_Messages;

        public fsResult(bool success, List<string> messages)
        {
            m_Success = success;
            m_Messages = messages ?? new List<string>();
        }

        public static fsResult Success => new fsResult(true, null);
        public static fsResult Fail(string message) => new fsResult(false, new List<string> { message });

        public bool Succeeded => m_Success;
        public bool Failed => !m_Success;
        public bool HasWarnings => m_Success && m_Messages != null && m_Messages.Count > 0;
        public IEnumerable<string> RawMessages => m_Messages ?? new List<string>();
        public string FormattedMessages => string.Join(",\n", RawMessages);

        public fsResult AssertSuccess()
        {
            if (Failed) throw new Exception("FullSerializer: " + FormattedMessages);
            return this;
        }

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (Failed || HasWarnings) throw new Exception("FullSerializer: " + FormattedMessages);
            return this;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class fsIgnoreAttribute : Attribute { }

    public static class fsJsonParser
    {
        private static readonly JsonDocumentOptions Options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        public static fsData Parse(string input)
        {
            using (JsonDocument doc = JsonDocument.Parse(input, Options))
                return Convert(doc.RootElement);
        }

        // As FullSerializer's: a failed result, not an exception, for text that is not JSON.
        public static fsResult Parse(string input, out fsData data)
        {
            try
            {
                data = Parse(input);
                return fsResult.Success;
            }
            catch (JsonException e)
            {
                data = null;
                return fsResult.Fail(e.Message);
            }
        }

        private static fsData Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.True: return new fsData(true);
                case JsonValueKind.False: return new fsData(false);
                case JsonValueKind.String: return new fsData(e.GetString());
                case JsonValueKind.Number:
                    string raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out long l)) return new fsData(l);
                    return new fsData(e.GetDouble());
                case JsonValueKind.Array:
                    var list = new List<fsData>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
                    return new fsData(list);
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, fsData>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                    return new fsData(dict);
                default: return new fsData();
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            var sb = new StringBuilder();
            Write(sb, data);
            return sb.ToString();
        }

        public static void CompressedJson(fsData data, TextWriter writer) => writer.Write(CompressedJson(data));

        private static void Write(StringBuilder sb, fsData data)
        {
            if (data == null || data.IsNull) sb.Append("null");
            else if (data.IsBool) sb.Append(data.AsBool ? "true" : "false");
            else if (data.IsInt64) sb.Append(data.AsInt64.ToString(CultureInfo.InvariantCulture));
            else if (data.IsDouble) WriteDouble(sb, data.AsDouble);
            else if (data.IsString) WriteString(sb, data.AsString);
            else if (data.IsList)
            {
                List<fsData> list = data.AsList;
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    Write(sb, list[i]);
                }
                sb.Append(']');
            }
            else
            {
                Dictionary<string, fsData> dict = data.AsDictionary;
                sb.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, fsData> kv in dict)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    WriteString(sb, kv.Key);
                    sb.Append(':');
                    Write(sb, kv.Value);
                }
                sb.Append('}');
            }
        }

        private static void WriteDouble(StringBuilder sb, double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                WriteString(sb, d.ToString(CultureInfo.InvariantCulture));
                return;
            }
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            sb.Append(s);
            if (s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) sb.Append(".0");
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}

namespace FullSerializer.Internal
{
    public static class fsPortableReflection
    {
        public static TAttribute GetAttribute<TAttribute>(MemberInfo element) where TAttribute : Attribute
        {
            return (TAttribute)Attribute.GetCustomAttribute(element, typeof(TAttribute), true);
        }
    }
}
