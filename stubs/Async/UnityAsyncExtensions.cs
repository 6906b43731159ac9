// Stand-in for UniTask v1's Unity awaiters (UniRx.Async): the awaiters of Unity's AsyncOperation, ResourceRequest and
// UnityWebRequestAsyncOperation (they resume on the operation's completed event).
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace UniRx.Async
{
    public static class UnityAsyncExtensions
    {
        public static UniTask ToUniTask(this AsyncOperation asyncOperation)
        {
            if (asyncOperation.isDone) return UniTask.CompletedTask;
            var source = new UniTaskCompletionSource();
            asyncOperation.completed += _ => source.TrySetResult();
            return source.Task;
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        static async UniTask<T> Then<T>(AsyncOperation asyncOperation, Func<T> result)
        {
            await asyncOperation.ToUniTask();
            return result();
        }

        public static UniTask<UnityEngine.Object>.Awaiter GetAwaiter(this ResourceRequest resourceRequest) =>
            Then(resourceRequest, () => resourceRequest.asset).GetAwaiter();

        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) =>
            Then(asyncOperation, () => asyncOperation.webRequest).GetAwaiter();
    }
}
