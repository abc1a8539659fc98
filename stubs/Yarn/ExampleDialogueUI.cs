// Stand-in for Yarn Spinner's example dialogue UI (Yarn.Unity.Example, with the studio's static CommandEvent): a text
// line is logged and shown for one frame (the player reads at once); a <<command a b>> line raises CommandEvent with
// the command name and its arguments ("quoted words" stay one argument), handler by handler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Yarn.Unity.Example
{
    public class ExampleDialogueUI : DialogueUIBehaviour
    {
        public static event Action<string, string[]> CommandEvent;

        bool npcOnRight;
        Sprite avatar;

        // Received by SendMessage from the game before a dialogue starts.
        public void SetOrientation(bool right) { npcOnRight = right; }
        public void SetAvatar(Sprite sprite) { avatar = sprite; }

        public override IEnumerator RunLine(Line line)
        {
            string speaker = avatar != null ? avatar.name : "npc";
            Debug.Log("[dialogue] " + (npcOnRight ? speaker + " (right): " : speaker + " (left): ") + line.text);
            yield return null;
        }

        public override IEnumerator RunCommand(Command command)
        {
            var words = Split(command.text);
            if (words.Count > 0 && CommandEvent != null)
            {
                var args = words.GetRange(1, words.Count - 1).ToArray();
                // Each handler runs even if one before it throws; the exception is logged and the dialogue goes on.
                foreach (Action<string, string[]> handler in CommandEvent.GetInvocationList())
                {
                    try
                    {
                        handler(words[0], args);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            yield break;
        }

        static List<string> Split(string text)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                        words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
                words.Add(word.ToString());
            return words;
        }
    }
}
