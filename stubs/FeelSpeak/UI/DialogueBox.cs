// Stand-in for Esper.FeelSpeak.UI.UGUI.DialogueBox: shows a graph's nodes one by one on Continue clicks.
using Esper.FeelSpeak.Graph;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Esper.FeelSpeak.UI.UGUI
{
    /// <summary>
    /// The dialogue box singleton. StartDialogue shows the first node; each click of the Continue
    /// button (the continueButton field, or else a child Button named "Continue") shows the next,
    /// and continuing past the last ends the dialogue. Every node shown raises
    /// Dialogue.onDialogueNodeTriggered; the end raises FeelSpeak.onDialogueEnded with the graph.
    /// </summary>
    public class DialogueBox : MonoBehaviour
    {
        /// <summary>Optional: shown while a dialogue runs, hidden otherwise (not this object itself).</summary>
        public GameObject panel;

        /// <summary>Optional: receives the current line.</summary>
        public TextMeshProUGUI textLabel;

        public Button continueButton;

        [System.NonSerialized] private DialogueGraph _graph;
        [System.NonSerialized] private int _index;
        [System.NonSerialized] private Button _hookedButton;

        static DialogueBox()
        {
            Engine.Resetting += () => Instance = null;
        }

        public static DialogueBox Instance { get; private set; }

        public bool IsDialogueRunning => _graph != null;

        /// <summary>The node on screen, or null when no dialogue runs.</summary>
        public DialogueNode CurrentNode => _graph != null ? _graph.nodes[_index] : null;

        public string CurrentText => CurrentNode?.text;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void Start()
        {
            HookContinueButton();
            if (!IsDialogueRunning && panel != null)
            {
                panel.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>Called by FeelSpeak.TriggerDialogue.</summary>
        internal void StartDialogue(DialogueGraph graph)
        {
            HookContinueButton();
            if (IsDialogueRunning)
            {
                EndDialogue();
            }
            if (graph.nodes == null || graph.nodes.Count == 0)
            {
                FeelSpeak.onDialogueEnded.Invoke(graph);
                return;
            }
            _graph = graph;
            _index = 0;
            if (panel != null)
            {
                panel.SetActive(true);
            }
            Show();
        }

        /// <summary>Shows the next node, or ends the dialogue after the last.</summary>
        public void Continue()
        {
            if (!IsDialogueRunning)
            {
                return;
            }
            if (_index + 1 < _graph.nodes.Count)
            {
                _index++;
                Show();
            }
            else
            {
                EndDialogue();
            }
        }

        public void EndDialogue()
        {
            DialogueGraph graph = _graph;
            if (graph == null)
            {
                return;
            }
            _graph = null;
            _index = 0;
            if (panel != null)
            {
                panel.SetActive(false);
            }
            if (textLabel != null)
            {
                textLabel.text = string.Empty;
            }
            FeelSpeak.onDialogueEnded.Invoke(graph);
        }

        private void Show()
        {
            DialogueNode node = _graph.nodes[_index];
            if (textLabel != null)
            {
                textLabel.text = node.text;
            }
            Dialogue.onDialogueNodeTriggered.Invoke(node);
        }

        private void HookContinueButton()
        {
            if (continueButton == null)
            {
                foreach (Button b in GetComponentsInChildren<Button>(true))
                {
                    if (b.name == "Continue")
                    {
                        continueButton = b;
                        break;
                    }
                }
            }
            if (continueButton != null && continueButton != _hookedButton)
            {
                continueButton.onClick.AddListener(Continue);
                _hookedButton = continueButton;
            }
        }
    }
}
