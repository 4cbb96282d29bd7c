// Stand-in for the TAS SDK (test automation): the SDK entry point, receivers, messages and reply types.
using System;
using System.Collections;
using System.Collections.Generic;

public delegate TasResult TasMessageReceiver(string parameters);

public delegate IEnumerator TasAsyncMessageReceiver(long key, string parameters);

public static class TasSDK
{
    public static bool Init()
    {
        return TasInternal.GetInstance().Init();
    }

    public static bool RegisterReceiver(string name, TasMessageReceiver receiver)
    {
        return TasInternal.GetInstance().RegisterDelegate(name, receiver);
    }
}

/// <summary>
/// A receiver's answer: key/value pairs. Being a dictionary, LitJson writes it as a JSON object.
/// </summary>
public sealed class TasResult : Dictionary<string, string>
{
    public static readonly TasResult SUCCESS = new TasResult { { "result", "SUCCESS" } };
    public static readonly TasResult FAIL = new TasResult { { "result", "FAIL" } };
}

public sealed class TasResultBuilder
{
    private readonly TasResult result = new TasResult();

    public static TasResultBuilder Builder()
    {
        return new TasResultBuilder();
    }

    public TasResultBuilder Put(string key, string value)
    {
        result[key] = value;
        return this;
    }

    public TasResult Build()
    {
        return result;
    }
}

public sealed class TasMessage
{
    public int messageType;
    public string message;
    public int messageId;
    public string stringParam;
    public double[] position;
    public long key;
    public List<string[]> componentInfoList;
}

/// <summary>
/// The app declares its [TasCustomAPI("name")] methods here; this game declares none.
/// </summary>
public class TasMessageHandler
{
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class TasCustomAPI : Attribute
{
    public string MethodName;

    public TasCustomAPI(string methodName)
    {
        MethodName = methodName;
    }
}

public sealed class TasAsyncResult
{
    public bool isFinish;
    public long key;
    public string executionResult;

    public TasAsyncResult(bool isFinish, long key, string executionResult)
    {
        this.isFinish = isFinish;
        this.key = key;
        this.executionResult = executionResult;
    }
}

public sealed class TasInvocationResult
{
    public string className;
    public string methodName;
    public TasResult result;

    public TasInvocationResult(string className, string methodName, TasResult result)
    {
        this.className = className;
        this.methodName = methodName;
        this.result = result;
    }
}

public sealed class TasAsyncCustomActionResult
{
    public int code;
    public string message;

    public TasAsyncCustomActionResult(int code, string message)
    {
        this.code = code;
        this.message = message;
    }
}

public static class JsonHelper
{
    public static string Json(object obj)
    {
        return Tas.Json.JsonMapper.ToJson(obj);
    }
}
