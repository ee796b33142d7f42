// Stand-in for the game server's ETTask (ETModel): an awaitable task type with its own async method builder, on top of Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ETModel
{
    [AsyncMethodBuilder(typeof(ETTaskBuilder))]
    public class ETTask
    {
        public readonly Task Task;

        public ETTask(Task task)
        {
            Task = task;
        }

        public static ETTask CompletedTask { get { return new ETTask(Task.CompletedTask); } }

        public TaskAwaiter GetAwaiter()
        {
            return Task.GetAwaiter();
        }
    }

    [AsyncMethodBuilder(typeof(ETTaskBuilder<>))]
    public class ETTask<T>
    {
        public readonly Task<T> Task;

        public ETTask(Task<T> task)
        {
            Task = task;
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return Task.GetAwaiter();
        }
    }

    public struct ETTaskBuilder
    {
        AsyncTaskMethodBuilder builder;

        public static ETTaskBuilder Create() { return new ETTaskBuilder { builder = AsyncTaskMethodBuilder.Create() }; }
        public ETTask Task { get { return new ETTask(builder.Task); } }
        public void Start<S>(ref S machine) where S : IAsyncStateMachine { builder.Start(ref machine); }
        public void SetStateMachine(IAsyncStateMachine machine) { builder.SetStateMachine(machine); }
        public void SetResult() { builder.SetResult(); }
        public void SetException(Exception e) { builder.SetException(e); }
        public void AwaitOnCompleted<A, S>(ref A awaiter, ref S machine) where A : INotifyCompletion where S : IAsyncStateMachine { builder.AwaitOnCompleted(ref awaiter, ref machine); }
        public void AwaitUnsafeOnCompleted<A, S>(ref A awaiter, ref S machine) where A : ICriticalNotifyCompletion where S : IAsyncStateMachine { builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine); }
    }

    public struct ETTaskBuilder<T>
    {
        AsyncTaskMethodBuilder<T> builder;

        public static ETTaskBuilder<T> Create() { return new ETTaskBuilder<T> { builder = AsyncTaskMethodBuilder<T>.Create() }; }
        public ETTask<T> Task { get { return new ETTask<T>(builder.Task); } }
        public void Start<S>(ref S machine) where S : IAsyncStateMachine { builder.Start(ref machine); }
        public void SetStateMachine(IAsyncStateMachine machine) { builder.SetStateMachine(machine); }
        public void SetResult(T result) { builder.SetResult(result); }
        public void SetException(Exception e) { builder.SetException(e); }
        public void AwaitOnCompleted<A, S>(ref A awaiter, ref S machine) where A : INotifyCompletion where S : IAsyncStateMachine { builder.AwaitOnCompleted(ref awaiter, ref machine); }
        public void AwaitUnsafeOnCompleted<A, S>(ref A awaiter, ref S machine) where A : ICriticalNotifyCompletion where S : IAsyncStateMachine { builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine); }
    }
}
