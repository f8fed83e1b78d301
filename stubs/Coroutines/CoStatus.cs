// Stand-in for the Coroutines library's CoStatus (written from its callers).
namespace Coroutines
{
    /// <summary>
    /// A coroutine's state. The game tests for a finished coroutine under six names; they all
    /// mean the same state: the routine has run past its last yield (or was disposed).
    /// </summary>
    public enum CoStatus
    {
        Suspended,
        Running,
        Dead,
        Ended = Dead,
        Fin = Dead,
        Done = Dead,
        Complete = Dead,
        Completed = Dead,
    }
}
