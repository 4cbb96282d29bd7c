/*
 * Implements a Java listener interface through AndroidJavaProxy. Each onMessage callback is turned
 * into a TasMessage and queued on the dispatcher for main-thread processing. Each parameter field
 * is read in its own try, so a missing or unreadable field leaves only that member at its default.
 */
using System;
using UnityEngine;

//Call native Receiver message
internal sealed class TasSdkMessageHandler : AndroidJavaProxy
{

    /// <summary>
    /// The proxy is bound to the Java interface named here, so this string must match the listener
    /// the native side calls.
    /// </summary>
    public TasSdkMessageHandler() : base("com.fenreto.tas.OnMessageListener") { }

    /// <summary>
    /// The name and parameter types must match the Java interface method, or the proxy is never
    /// called.
    /// </summary>
    void onMessage( int messageType, string message, AndroidJavaObject paramObject )
    {
        TasMessage tasMessage = new TasMessage();
        tasMessage.messageType = messageType;
        tasMessage.message = message;
        
        try {
            int messageId = paramObject.Get<int>("messageId");
            tasMessage.messageId = messageId;
        } catch(Exception) {
            //do nothing
        }

        try {
            string parameter = paramObject.Get<string>("strArg");
            tasMessage.stringParam = parameter;
        } catch(Exception) {
            //do nothing
        }

        //setPostion
        try {
            float[] sourcePos = paramObject.Get<float[]>("position");
            // Each Java float is widened to double, so {1.5f, 2f} becomes {1.5, 2.0}.
            tasMessage.position = Array.ConvertAll(sourcePos, x => (double) x);
        } catch(Exception) {
            //do nothing
        }

        //setKey  -  Call Coroutine
        try {
            long key = paramObject.Get<long>("key");
            tasMessage.key = key;
        } catch(Exception) {
            //do nothing
        }

        try {
            // Entries are fetched one index at a time. If any call throws, componentInfoList is
            // never assigned, because the assignment comes after the loop.
            int size = paramObject.Call<int>("getComponentInfoListSize");

            var tasComponentInfoList = new System.Collections.Generic.List<string[]>();
            for (int i = 0; i < size; i++) {
                tasComponentInfoList.Add(paramObject.Call<string[]>("getComponentInfo", i));
            }
            tasMessage.componentInfoList = tasComponentInfoList;
        } catch(Exception) {
            //do nothing
        }

        
        // Queued for Update to process, and dropped with a warning if the dispatcher's Init has
        // not run.
        TasMainThreadDispatcher.Instance.pushMessage(tasMessage);
    }
}
