using DG.Tweening;
using UnityEngine;

namespace Systems
{
    /// <summary>
    /// A named gate that LevelGateManager finds; Raise and Lower move it between two world
    /// positions.
    /// </summary>
    public class LevelGate : MonoBehaviour
    {
        /// <summary>
        /// Key used by LevelGateManager for lookup by name.
        /// </summary>
        public string Name;

        [SerializeField] private Vector3 raisedPosition;
        [SerializeField] private Vector3 loweredPosition;
        [SerializeField] private float moveDuration = 1f;
        [SerializeField] private Ease moveEase = Ease.OutQuad;

        private Tween _moveTween;

        public void Raise() => MoveTo(raisedPosition);

        public void Lower() => MoveTo(loweredPosition);

        private void MoveTo(Vector3 position)
        {
            // A new move replaces the running one, from wherever the gate stands now.
            _moveTween?.Kill();
            _moveTween = transform.DOMove(position, moveDuration).SetEase(moveEase);
        }

        private void OnDestroy()
        {
            _moveTween?.Kill();
        }
    }
}
