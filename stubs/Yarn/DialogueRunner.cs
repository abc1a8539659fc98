// Stand-in for Yarn Spinner's Unity runner (Yarn.Unity, with the studio's static instance and completion callback):
// runs a node's steps through the dialogue UI in a coroutine, one dialogue at a time.
using System;
using System.Collections;
using UnityEngine;

namespace Yarn.Unity
{
    public abstract class DialogueUIBehaviour : MonoBehaviour
    {
        public virtual IEnumerator DialogueStarted() { yield break; }
        public abstract IEnumerator RunLine(Line line);
        public abstract IEnumerator RunCommand(Command command);
        public virtual IEnumerator DialogueComplete() { yield break; }
    }

    public class DialogueRunner : MonoBehaviour
    {
        public static DialogueRunner instance;

        public DialogueUIBehaviour dialogueUI;

        readonly Dialogue dialogue = new Dialogue();

        public bool isDialogueRunning { get; private set; }

        void Awake()
        {
            instance = this;
        }

        // Coroutines stop with the object, so a dialogue cut short no longer counts as running.
        void OnDisable()
        {
            isDialogueRunning = false;
        }

        public void AddScript(TextAsset asset)
        {
            dialogue.LoadString(asset.text);
        }

        // A dialogue started while another runs waits for it to end. An unknown node logs an error and completes
        // at once.
        public void StartDialogue(string startNode, Action onComplete)
        {
            StartCoroutine(RunDialogue(startNode, onComplete));
        }

        IEnumerator RunDialogue(string startNode, Action onComplete)
        {
            while (isDialogueRunning)
                yield return null;
            isDialogueRunning = true;

            if (dialogueUI == null)
                Debug.LogError("DialogueRunner: no dialogue UI set, can't run the dialogue");
            else
            {
                yield return dialogueUI.DialogueStarted();
                if (!dialogue.NodeExists(startNode))
                    Debug.LogError("DialogueRunner: no node named " + startNode);
                else
                {
                    foreach (var step in dialogue.Run(startNode))
                    {
                        if (step is Line line)
                            yield return dialogueUI.RunLine(line);
                        else
                            yield return dialogueUI.RunCommand((Command)step);
                    }
                }
                yield return dialogueUI.DialogueComplete();
            }

            isDialogueRunning = false;
            if (onComplete != null)
                onComplete();
        }
    }
}
