// Stand-in for the Android TAS automation service: the Java classes the SDK calls and the requests it sends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public static class TasService
{
    private static AndroidJavaProxy listener;
    private static int lastMessageId;
    private static readonly ConcurrentDictionary<int, TaskCompletionSource<string>> replies = new ConcurrentDictionary<int, TaskCompletionSource<string>>();

    public static void Register()
    {
        UnityHost.RegisterJavaClass("com.fenreto.tas.Tas", typeof(TasJavaClass));
        UnityHost.RegisterJavaClass("com.unity3d.player.UnityPlayer", typeof(UnityPlayerJavaClass));
    }

    /// <summary>
    /// Drops the replies and pending requests. The listener stays, like the SDK's
    /// process-wide TasInternal, which initializes it once and never again.
    /// </summary>
    public static void Reset()
    {
        replies.Clear();
    }

    /// <summary>
    /// Sends onMessage from a worker thread, as Android does; completes with the reply sent back
    /// under the request's messageId (the main thread must keep running frames meanwhile).
    /// </summary>
    public static Task<string> Request(int messageType, string message, string strArg = null, float[] position = null, long key = 0, List<string[]> componentInfo = null)
    {
        AndroidJavaProxy target = listener;
        if (target == null)
        {
            return Task.FromException<string>(new InvalidOperationException("TAS is not initialized: no listener"));
        }
        MessageParam param = new MessageParam();
        param.messageId = Interlocked.Increment(ref lastMessageId);
        param.strArg = strArg;
        param.position = position;
        param.key = key;
        param.componentInfo = componentInfo ?? new List<string[]>();
        TaskCompletionSource<string> reply = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        replies[param.messageId] = reply;
        Task.Run(() =>
        {
            try
            {
                target.Invoke("onMessage", new object[] { messageType, message, UnityHost.WrapJavaObject(param) });
            }
            catch (Exception e)
            {
                replies.TryRemove(param.messageId, out _);
                reply.TrySetException(e);
            }
        });
        return reply.Task;
    }

    public static class TasJavaClass
    {
        public static bool initialize(object activity, AndroidJavaProxy messageListener)
        {
            listener = messageListener;
            return true;
        }

        public static void sendMessage(int id, string result)
        {
            TaskCompletionSource<string> reply;
            if (replies.TryRemove(id, out reply))
            {
                reply.TrySetResult(result);
            }
        }

        public static void sendAsyncMessage(string json)
        {
            Debug.Log("[TAS] async result " + json);
        }
    }

    public static class UnityPlayerJavaClass
    {
        public static object currentActivity = new object();
    }

    /// <summary>
    /// The request parameters, read by the SDK through Get/Call by member name.
    /// </summary>
    private sealed class MessageParam
    {
        public int messageId;
        public string strArg;
        public float[] position;
        public long key;
        public List<string[]> componentInfo;

        public int getComponentInfoListSize()
        {
            return componentInfo.Count;
        }

        public string[] getComponentInfo(int i)
        {
            return componentInfo[i];
        }
    }
}
