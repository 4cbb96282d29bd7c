/*
 * Collects messages pushed from other code into a static queue and, on each Unity Update, drains
 * it on the main thread and dispatches each message by its messageType. Any non-empty result
 * string is sent back with the message's messageId through TasInternal.SendMessage. Init must run
 * before pushMessage, or messages are dropped with a warning. Async custom actions run as
 * coroutines whose keys stay in runningActionList while they run, so a health-check message can
 * ask about a key. Their final outcome is sent separately through SendCoroutineProcessResult.
 * Handler exceptions are turned into reply strings instead of escaping Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Tas.Json;
using Tas.Helpers;

public class TasMainThreadDispatcher : Singleton<TasMainThreadDispatcher>
{

    /// <summary>
    /// Set only by Init; until then pushMessage drops every message.
    /// </summary>
    private bool isIniitalized;

    /// <summary>
    /// Static and shared between callers of pushMessage and Update; every access locks on this
    /// queue.
    /// </summary>
    private static readonly Queue<TasMessage> _executionQueue = new Queue<TasMessage>();

    /// <summary>
    /// Keys of async actions whose wrapper coroutine is still running. Because this is a list, a
    /// repeated key is stored twice, and Remove takes out one occurrence, so the key still reads as
    /// running until both runs end.
    /// </summary>
    private List<long> runningActionList = new List<long>();

    public void Init() 
    {
        isIniitalized = true;
    }

    /// <summary>
    /// Unity calls this once per frame on the main thread.
    /// </summary>
    private void Update()
    {
        // The lock is held while every queued message is processed, so a pushMessage call made
        // meanwhile waits until the whole queue has been drained.
        lock (_executionQueue){
            while (_executionQueue.Count > 0)
            {
                TasMessage tasMessage = _executionQueue.Dequeue();
                processMessage(tasMessage);
            }
        }
    }

    // push message to queue. message Dispatcher process message on main thread
    public void pushMessage(TasMessage tasMessage) {
        if (!isIniitalized) {
            Debug.LogWarning("TAS Init must be in mainthread");
            return;
        }
        lock (_executionQueue) {
           _executionQueue.Enqueue(tasMessage); 
        }
    }

 
    //In main thread, Process message
    private void processMessage(TasMessage tasMessage)
    {
        // An unknown messageType, or a handler that returns an empty string, leaves this empty,
        // and then no reply is sent.
        string result = string.Empty;
        switch (tasMessage.messageType)
        {
            case Constants.TAS_SDK_MESSAGE: //TasSdk message
                result = ProcessTasSDKMessage(tasMessage);
                break;
            case Constants.TAS_DYNAMIC_SDK_MESSAGE: //TasDynamicSdk message
                result = ProcessTasDynamicSDKMessage(tasMessage);
                break;
            case Constants.TAS_CUSTOM_SYNC_MESSAGE: // SyncCustomAction
                result = ProcessTasCustomMessage(tasMessage);
                break;
            case Constants.TAS_CUSTOM_ASYNC_MESSAGE: //AsyncCustomAction
                result = ProcessTasCustomAsyncMessage(tasMessage);
                break;
            case Constants.TAS_CUSTOM_ASYNC_HEALTH_CHECK_MESSAGE: //Check AsyncCustomScript Running
                // bool.ToString yields "True" or "False".
                result = IsAsyncActionRunning(tasMessage.key).ToString();
                break;
            default:
            break;
        }

        if (string.Empty != result) {
           TasInternal.GetInstance().SendMessage(tasMessage.messageId, result);
        }
    }
        
    private string ProcessTasSDKMessage(TasMessage tasMessage)
    {
        try {
            // An unknown name falls to default, and that text is still sent back as the reply.
            switch (tasMessage.message) {
                case "GetRegisteredReceiver":{
                    var registeredReceiverList = new Dictionary<string, ArrayList>();
                    registeredReceiverList.Add("sync", TasInternal.GetInstance().GetRegisteredSyncReceiverList());
                    registeredReceiverList.Add("async", TasInternal.GetInstance().GetRegisteredAsyncReceiverList());
                    return JsonMapper.ToJson(registeredReceiverList);
                }
                case "GetScene": {
                    return TasUIHelper.GetInstance().GetScene();
                }
                case "GetSceneList": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetSceneList());
                }
                case "GetGameObjectListByMarker": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetGameObjectListByMarker(tasMessage.stringParam));
                }
                case "GetGameObjectListByName": {
                    // The position from the message is passed through to the name, text, sprite
                    // and texture lookups.
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetGameObjectListByName(tasMessage.stringParam, tasMessage.position));
                }
                case "GetGameObjectListByText": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetGameObjectListByText(tasMessage.stringParam, tasMessage.position));
                }
                case "GetGameObjectListBySprite": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetGameObjectListBySprite(tasMessage.stringParam, tasMessage.position));
                }
                case "GetGameObjectListByTexture": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetGameObjectListByTexture(tasMessage.stringParam, tasMessage.position));
                }
                case "GetGameObjectListByPosition": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetGameObjectListByPosition(tasMessage.position));
                }
                case "GetUIHierachy": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetUIHierachy());
                }
                case "GetUIHierachyAllComponents": {
                    return JsonMapper.ToJson(TasUIHelper.GetInstance().GetUIHierachyAllComponents());
                }
                default:
                    return "There is no implementation";
            }
        }
        catch(Exception e) {
            // The exception text and stack trace become the reply, so the caller sees the failure.
            // The exception does not leave Update's loop, which would stop the remaining queued
            // messages from being processed this frame.
            Debug.Log("Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace);
            return "Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace;
        }
    }

    private string ProcessTasDynamicSDKMessage(TasMessage tasMessage) {
        try {
            switch (tasMessage.message) {
                case "GetAllComponentTypes": {
                    return Tas.Json.JsonMapper.ToJson(TasUIHelper.GetInstance().GetAllComponentTypes());
                }
                case "GetComponentInfo": {
                    // Only the first string of the first entry is used. An empty list or a null
                    // first entry returns "Invalid parameter", and an empty first array throws and
                    // is reported by the catch below.
                    if (tasMessage.componentInfoList.Count < 1 || tasMessage.componentInfoList[0] == null) {
                        return "Invalid parameter";
                    }
                    return TasUIHelper.GetInstance().GetComponentInfo(tasMessage.componentInfoList[0][0]);
                }
                case "GetCustomObjectListByMarker": {
                    return Tas.Json.JsonMapper.ToJson(TasUIHelper.GetInstance().GetCustomObjectListByMarker(tasMessage.componentInfoList, tasMessage.stringParam, tasMessage.position));
                }
                case "GetCustomObjectListByName": {
                    return Tas.Json.JsonMapper.ToJson(TasUIHelper.GetInstance().GetCustomObjectListByName(tasMessage.componentInfoList, tasMessage.stringParam, tasMessage.position));
                }
                case "GetCustomObjectListByPosition": {
                    return Tas.Json.JsonMapper.ToJson(TasUIHelper.GetInstance().GetCustomObjectListByPosition(tasMessage.componentInfoList, tasMessage.position));
                }
                case "GetCustomObjectListByValue": {
                    return Tas.Json.JsonMapper.ToJson(TasUIHelper.GetInstance().GetCustomObjectListByValue(tasMessage.componentInfoList, tasMessage.position));
                }
                default:
                    return "There is no implementation";
            }
        }
        catch(Exception e) {
            Debug.Log("Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace);
            return "Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace;
        }
    }
    
    private string ProcessTasCustomMessage(TasMessage tasMessage)
    {
        try {
            TasMessageReceiver receiver = null;
            MethodInfo methodInfo = null;
            TasResult tasResult = null;
            string methodName = string.Empty;
            string className = string.Empty;
            
            // A registered sync receiver takes priority over a reflected handler method with the
            // same name.
            if (TasInternal.GetInstance().TryGetSyncMessageReceiver(tasMessage.message, out receiver) && receiver != null)
            {
                methodName = receiver.Method.Name;
                className = receiver.Method.DeclaringType.ToString();

                tasResult = receiver(tasMessage.stringParam);

            } else if (TasInternal.GetInstance().TryGetSyncCustomAPIMethod(tasMessage.message, out methodInfo) && methodInfo != null) {
                var tasMessageHandler = TasInternal.GetInstance().GetTasMessageHandler();
                // With no handler object, tasResult stays null and the class and method names stay
                // empty, but an invocation result is still serialized and returned.
                if (tasMessageHandler != null) {
                    methodName = methodInfo.Name;
                    className = typeof(TasMessageHandler).ToString();

                    // The cast throws if the method returns something that is not a TasResult, and
                    // the catch below reports that.
                    tasResult = (TasResult) methodInfo.Invoke(tasMessageHandler, new object[] { tasMessage.stringParam });
                }
            } else {
                return "There is no implementation";
            }

            // The class and method names are wrapped with the result so the reply shows which code
            // produced it.
            return JsonHelper.Json(new TasInvocationResult(className, methodName, tasResult));
        }
        catch(Exception e)
        {
            Debug.Log("Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace);
            return "Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace;
        }
            
    }


    /// <summary>
    /// Returns as soon as the coroutine is started, with code 0 for started, -1 for no handler and
    /// 1 for no such action. The action's own outcome comes later through
    /// SendCoroutineProcessResult under the same key.
    /// </summary>
    public string ProcessTasCustomAsyncMessage(TasMessage tasMessage)
    {
        try { 
            TasAsyncMessageReceiver asyncReceiver;

            if (TasInternal.GetInstance().TryGetAsyncMessageReceiver(tasMessage.message, out asyncReceiver) && asyncReceiver != null)
            {
                StartCoroutine(WrapCoroutine(asyncReceiver, tasMessage.key, tasMessage.stringParam));

                return JsonMapper.ToJson(new TasAsyncCustomActionResult(0, "AsyncCustomAction enqueued to main thread"));
            } else {
                MethodInfo methodInfo = null;
                if (TasInternal.GetInstance().TryGetAsyncCustomAPIMethod(tasMessage.message, out methodInfo) && methodInfo != null) {
                    var tasMessageHandler = TasInternal.GetInstance().GetTasMessageHandler();
                    if (tasMessageHandler != null) {
                        StartCoroutine(WrapCoroutine(methodInfo, tasMessageHandler, tasMessage.key, tasMessage.stringParam));
                        return JsonMapper.ToJson(new TasAsyncCustomActionResult(0, "AsyncCustomAction enqueued to main thread"));
                    } else {
                        return JsonMapper.ToJson(new TasAsyncCustomActionResult(-1, "Handler is not found"));
                    }
                } else {
                    return JsonMapper.ToJson(new TasAsyncCustomActionResult(1, "There is no implementation"));
                }
            }
        }
        catch(Exception e)
        {
            Debug.Log("Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace);
            return "Exception occurred in onMessage - " + e.Message + "\n" + e.StackTrace;
        }
    }

    /// <summary>
    /// The key reads as running from here until after the result is sent. The first argument sent
    /// is true even when failure holds an exception message.
    /// </summary>
    IEnumerator WrapCoroutine(TasAsyncMessageReceiver receiver, long key, string parameter) {
        AddRunningActionKey(key);
        string failure = null;
        // Yielding on the nested StartCoroutine suspends this wrapper until RunCatching ends, so
        // the result and the key removal come only after the action finishes.
        yield return StartCoroutine(RunCatching(() => receiver(key, parameter), message => failure = message));

        // Sent when the inner coroutine completes or throws; an exception's message is the result.
        TasInternal.GetInstance().SendCoroutineProcessResult(true, key, failure ?? "coroutine is finishied succesfully");

        // Removed only after the result is sent, so IsAsyncActionRunning keeps returning true
        // until this point.
        RemoveRunningActionKey(key);
    }

    IEnumerator WrapCoroutine(MethodInfo methodInfo, TasMessageHandler handler, long key, string parameter) {
        AddRunningActionKey(key);
        // The reflected method must take (long, string) and return IEnumerator, otherwise the
        // failure is sent as this action's result.
        string failure = null;
        // If Invoke returns null, the cast gives a null routine, and RunCatching reports the
        // NullReferenceException from MoveNext as this action's failure.
        yield return StartCoroutine(RunCatching(() => (IEnumerator) methodInfo.Invoke(handler, new object[] { key, parameter }), message => failure = message));

        TasInternal.GetInstance().SendCoroutineProcessResult(true, key, failure ?? "coroutine is finishied succesfully");
        
        RemoveRunningActionKey(key);
    }

    /// <summary>
    /// Starts and steps the routine here, so an exception in it ends only this iterator and its
    /// message goes to failed.
    /// </summary>
    IEnumerator RunCatching(Func<IEnumerator> start, Action<string> failed) {
        // The routine is created lazily inside the try, so an exception thrown by start itself is
        // caught too. The ?? operator means start runs only once.
        IEnumerator routine = null;
        while (true) {
            try {
                routine = routine ?? start();
                // C# allows no yield return inside a try that has a catch, so only the MoveNext
                // step sits in the try and Current is yielded outside it.
                if (!routine.MoveNext()) {
                    yield break;
                }
            }
            catch(Exception e)
            {
                // GetBaseException unwraps the TargetInvocationException from reflection, so the
                // reported text is the invoked method's own exception message.
                failed(e.GetBaseException().Message);
                yield break;
            }
            // Passing the inner routine's Current on to Unity makes the scheduler honor its waits,
            // such as null for the next frame.
            yield return routine.Current;
        }
    }

    private void AddRunningActionKey(long key) {
        // Each access to the list locks on it, matching the lock used in IsAsyncActionRunning.
        lock (runningActionList) {
            runningActionList.Add(key);
        }
    }

    private void RemoveRunningActionKey(long key) {
        lock (runningActionList) {
            runningActionList.Remove(key);
        }
    }

    /// <summary>
    /// Answers the health-check message for a key.
    /// </summary>
    public bool IsAsyncActionRunning(long key) {
        lock (runningActionList) {
            return runningActionList.Contains(key);
        }
    }

    

}
