// Stand-in for Yarn Spinner (namespace Yarn): reads Yarn scripts (text form "title: ... --- body ===", or the JSON
// export [{"title", "body"}]) into nodes of text lines and <<command>> lines. Options, jumps and conditionals are
// not interpreted: such lines are kept as text lines.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Yarn
{
    public class Line
    {
        public string text;
    }

    public class Command
    {
        public string text;
    }

    public class Dialogue
    {
        readonly Dictionary<string, List<object>> nodes = new Dictionary<string, List<object>>();

        public void LoadString(string text)
        {
            if (text.TrimStart().StartsWith("["))
            {
                using var document = JsonDocument.Parse(text);
                foreach (var node in document.RootElement.EnumerateArray())
                    nodes[node.GetProperty("title").GetString().Trim()] = ParseBody(node.GetProperty("body").GetString());
                return;
            }

            string title = null;
            List<string> body = null;
            foreach (var raw in text.Replace("\r", "").Split('\n'))
            {
                var line = raw.Trim();
                if (body == null)
                {
                    if (line.StartsWith("title:"))
                        title = line.Substring("title:".Length).Trim();
                    else if (line == "---")
                        body = new List<string>();
                }
                else if (line == "===")
                {
                    if (title != null)
                        nodes[title] = ParseBody(string.Join("\n", body));
                    title = null;
                    body = null;
                }
                else
                {
                    body.Add(line);
                }
            }
        }

        public bool NodeExists(string nodeName)
        {
            return nodeName != null && nodes.ContainsKey(nodeName);
        }

        // The steps of a node, in order: Line or Command.
        public IEnumerable<object> Run(string nodeName)
        {
            return nodes[nodeName];
        }

        static List<object> ParseBody(string body)
        {
            var steps = new List<object>();
            foreach (var raw in body.Replace("\r", "").Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("//"))
                    continue;
                // Every <<...>> line becomes a Command handed to the UI, <<set>> and <<if>> lines
                // included; Yarn Spinner itself evaluates those as part of the language instead of
                // passing them on as commands.
                if (line.StartsWith("<<") && line.EndsWith(">>"))
                    steps.Add(new Command { text = line.Substring(2, line.Length - 4).Trim() });
                else
                    steps.Add(new Line { text = line });
            }
            return steps;
        }
    }
}
