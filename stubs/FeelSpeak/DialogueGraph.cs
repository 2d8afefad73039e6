// Stand-in for Esper.FeelSpeak.Graph.DialogueGraph and DialogueNode: a dialogue asset as a list of lines.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Esper.FeelSpeak.Graph
{
    /// <summary>A dialogue asset: its name, id and the nodes shown one after another.</summary>
    public class DialogueGraph : ScriptableObject
    {
        public string graphName;

        public int id;

        public List<DialogueNode> nodes = new List<DialogueNode>();

        /// <summary>
        /// Builds a graph whose nodes are the lines in order, with node ids 1..n. The host registers
        /// it with FeelSpeak.RegisterGraph to make it findable by name or id.
        /// </summary>
        public static DialogueGraph Create(string name, int id, params string[] lines)
        {
            var graph = CreateInstance<DialogueGraph>();
            graph.name = name;
            graph.graphName = name;
            graph.id = id;
            for (int i = 0; i < lines.Length; i++)
            {
                graph.nodes.Add(new DialogueNode { id = i + 1, graphId = id, text = lines[i] });
            }
            return graph;
        }
    }

    /// <summary>One line of a dialogue.</summary>
    [Serializable]
    public class DialogueNode
    {
        public int id;

        public int graphId;

        public string text;

        public override string ToString() => $"[{graphId}:{id}] {text}";
    }

    /// <summary>Dialogue-wide events.</summary>
    public static class Dialogue
    {
        /// <summary>Raised for every node the dialogue box shows.</summary>
        public static UnityEngine.Events.UnityEvent<DialogueNode> onDialogueNodeTriggered =
            new UnityEngine.Events.UnityEvent<DialogueNode>();

        static Dialogue()
        {
            Engine.Resetting += () => onDialogueNodeTriggered = new UnityEngine.Events.UnityEvent<DialogueNode>();
        }
    }
}
