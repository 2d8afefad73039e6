/*
 * Plays FeelSpeak dialogue graphs as awaitable tasks and relays the node events of the graph in
 * play. PlayAsync checks its inputs and claims a flag shared by all runners. It forwards only
 * nodes of the current graph to OnNodeTriggered, triggers the graph, and waits until FeelSpeak
 * reports that graph ended or the token is cancelled, then releases the flag and listeners.
 * WaitForNodeAsync listens on OnNodeTriggered, so it only completes for nodes relayed while this
 * runner is playing a graph.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Esper.FeelSpeak;
using Esper.FeelSpeak.Graph;
using Esper.FeelSpeak.UI.UGUI;

namespace EnemyIsYou.Dialogue
{
    public class DialogueRunner
    {
        /// <summary>
        /// Static, so one running dialogue blocks PlayAsync on every runner instance, and IsRunning
        /// reports a dialogue started by any runner.
        /// </summary>
        private static bool _isAnyRunning;
        
        public event Action<DialogueNode> OnNodeTriggered;

        public bool IsRunning => _isAnyRunning;

        private DialogueGraph _currentGraph;
        private UnityEngine.Events.UnityAction<DialogueNode> _onNodeHandler;

        public async UniTask PlayAsync(DialogueGraph graph, CancellationToken ct = default)
        {
            if (graph == null)
                throw new ArgumentNullException(nameof(graph));

            if (_isAnyRunning)
                throw new InvalidOperationException(
                    $"Диалог уже запущен ({_currentGraph?.graphName}). " +
                    $"FeelSpeak не поддерживает параллельные диалоги.");

            if (DialogueBox.Instance == null)
                throw new InvalidOperationException(
                    "DialogueBox.Instance == null. Убедитесь, что префаб DialogueBox есть на сцене.");

            // An already cancelled token starts nothing.
            ct.ThrowIfCancellationRequested();
            _isAnyRunning = true;
            _currentGraph = graph;

            // FeelSpeak raises node events for every graph, so nodes whose graphId differs from
            // the current graph's id are dropped here.
            _onNodeHandler = node =>
            {
                if (node.graphId != _currentGraph.id)
                    return;

                OnNodeTriggered?.Invoke(node);
            };

            Esper.FeelSpeak.Graph.Dialogue.onDialogueNodeTriggered.AddListener(_onNodeHandler);

            try
            {
                var tcs = new UniTaskCompletionSource();

                UnityEngine.Events.UnityAction<DialogueGraph> onEnded = null;

                // Compares the ended graph by reference with the one in play, then removes itself
                // so the listener does not outlive this run.
                onEnded = endedGraph =>
                {
                    if (endedGraph != _currentGraph)
                        return;

                    FeelSpeak.onDialogueEnded.RemoveListener(onEnded);
                    tcs.TrySetResult();
                };

                FeelSpeak.onDialogueEnded.AddListener(onEnded);

                // On cancellation this removes the end listener, closes the dialogue box if it is
                // still running and cancels the task, so the await below throws
                // OperationCanceledException. Disposing the registration after the await keeps a
                // later cancel from acting.
                using (ct.Register(() =>
                {
                    FeelSpeak.onDialogueEnded.RemoveListener(onEnded);

                    if (DialogueBox.Instance != null && DialogueBox.Instance.IsDialogueRunning)
                        DialogueBox.Instance.EndDialogue();

                    tcs.TrySetCanceled();
                }))
                {
                    // Both listeners are attached before triggering, so an end reported straight
                    // away is still caught.
                    FeelSpeak.TriggerDialogue(graph);

                    await tcs.Task;
                }
            }
            finally
            {
                // Runs on completion, cancellation and failure alike, so the shared flag is
                // cleared and another dialogue can start.
                _isAnyRunning = false;

                if (_onNodeHandler != null)
                {
                    Esper.FeelSpeak.Graph.Dialogue.onDialogueNodeTriggered.RemoveListener(_onNodeHandler);
                    _onNodeHandler = null;
                }

                _currentGraph = null;
            }
        }

        public async UniTask PlayAsync(
            string graphName,
            CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(graphName))
                throw new ArgumentException(
                    "Имя графа не может быть пустым.",
                    nameof(graphName));

            // Looks the graph up by name and throws ArgumentException when it is not found, before
            // any shared state is touched.
            var graph = FeelSpeak.GetDialogueGraph(graphName);

            if (graph == null)
                throw new ArgumentException(
                    $"Граф диалога '{graphName}' не найден в " +
                    $"Resources/FeelSpeakResources/Dialogues/. " +
                    $"Проверьте имя и наличие файла.",
                    nameof(graphName));

            await PlayAsync(graph, ct);
        }

        public async UniTask PlayAsync(
            int graphId,
            CancellationToken ct = default)
        {
            var graph = FeelSpeak.GetDialogueGraph(graphId);

            if (graph == null)
                throw new ArgumentException(
                    $"Граф диалога с ID {graphId} не найден.",
                    nameof(graphId));

            await PlayAsync(graph, ct);
        }

        public async UniTask WaitForNodeAsync(
            int nodeId,
            CancellationToken ct = default)
        {
            // Must be called before the awaited node is reached. It resolves on the first relayed
            // node with a matching id and unsubscribes; on cancellation it unsubscribes and throws
            // OperationCanceledException.
            var tcs = new UniTaskCompletionSource();

            Action<DialogueNode> handler = null;

            handler = node =>
            {
                if (node.id != nodeId)
                    return;

                OnNodeTriggered -= handler;
                tcs.TrySetResult();
            };

            OnNodeTriggered += handler;

            using (ct.Register(() =>
            {
                OnNodeTriggered -= handler;
                tcs.TrySetCanceled();
            }))
            {
                await tcs.Task;
            }
        }
    }
}
