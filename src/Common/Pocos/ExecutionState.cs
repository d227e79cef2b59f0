/*
 * Reports a task's outcome: IsSuccess starts false and only Success sets it to true.
 */
namespace Platinum.Common.Pocos
{
    public class ExecutionState
    {
        public bool IsSuccess { get; private set; }

        public void Success()
        {
            IsSuccess = true;
        }
    }
}
