/*
 * Lets the caller of StartScenario await the arrival of all rally-point squads and then release
 * the waiting units. Release frees every arrived group waiting in the squad director, not only
 * this run's groups.
 */
using Cysharp.Threading.Tasks;

namespace Combat
{
    public class SquadHandle
    {
        private readonly SquadDirector director;
        private readonly UniTaskCompletionSource signal;

        internal SquadHandle(SquadDirector director, UniTaskCompletionSource signal)
        {
            this.director = director;
            this.signal = signal;
        }

        public UniTask WaitArrival() => signal.Task;
        public void Release() => director.ReleaseAllUnreleased();
    }
}
