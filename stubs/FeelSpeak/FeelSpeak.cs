// Stand-in for Esper.FeelSpeak.FeelSpeak: the graph registry, dialogue start and the end event.
using System.Collections.Generic;
using Esper.FeelSpeak.Graph;
using Esper.FeelSpeak.UI.UGUI;
using UnityEngine;
using UnityEngine.Events;

namespace Esper.FeelSpeak
{
    public static class FeelSpeak
    {
        private static readonly List<DialogueGraph> s_graphs = new List<DialogueGraph>();

        /// <summary>Raised with the graph when a dialogue ends (last node continued, or EndDialogue).</summary>
        public static UnityEvent<DialogueGraph> onDialogueEnded = new UnityEvent<DialogueGraph>();

        static FeelSpeak()
        {
            Engine.Resetting += OnResetting;
        }

        /// <summary>Makes a graph findable by GetDialogueGraph (the stand-in for the Resources folder).</summary>
        public static void RegisterGraph(DialogueGraph graph)
        {
            if (graph != null && !s_graphs.Contains(graph))
            {
                s_graphs.Add(graph);
            }
        }

        public static DialogueGraph GetDialogueGraph(string graphName) =>
            s_graphs.Find(g => g != null && g.graphName == graphName);

        public static DialogueGraph GetDialogueGraph(int id) =>
            s_graphs.Find(g => g != null && g.id == id);

        /// <summary>Starts the graph in the dialogue box; a dialogue already running is ended first.</summary>
        public static void TriggerDialogue(DialogueGraph graph)
        {
            if (graph == null)
            {
                Debug.LogWarning("FeelSpeak: TriggerDialogue with no graph");
                return;
            }
            if (DialogueBox.Instance == null)
            {
                Debug.LogWarning($"FeelSpeak: no DialogueBox to show '{graph.graphName}'");
                return;
            }
            DialogueBox.Instance.StartDialogue(graph);
        }

        private static void OnResetting()
        {
            s_graphs.Clear();
            onDialogueEnded = new UnityEvent<DialogueGraph>();
        }
    }
}
