/*
 * Connects Unity C# code to an Android Java class through one shared instance that is created on
 * first request. Init calls Init on the TasMainThreadDispatcher singleton, checks that the Java
 * class loads, and builds a TasMessageHandler. It then files that handler's attribute-tagged
 * methods into name-keyed tables by their signature, and calls the Java "initialize" with the
 * current activity and a TasSdkMessageHandler. Callers add or remove delegate receivers by name,
 * and the TryGet methods and name lists read the same four dictionaries. Results go back to Java
 * either as a message id with text or as a JSON-serialized TasAsyncResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tas.Json;
using UnityEngine;

public sealed class TasInternal
{
	/// <summary>
	/// The shared instance that GetInstance creates on first call and returns afterwards.
	/// </summary>
	private static volatile TasInternal instance;

	/// <summary>
	/// One lock object used by both GetInstance and the body of Init.
	/// </summary>
	private static object sync = new object();

	/// <summary>
	/// Once set, IsAvailable returns the cached isAvailable instead of probing the Java class
	/// again.
	/// </summary>
	private volatile bool isChecked;

	private volatile bool isAvailable;

	private volatile bool isInitialized;

	private TasMessageHandler tasMessageHandler;

	private AndroidJavaClass tasClass;

	/// <summary>
	/// Receivers added at runtime through RegisterDelegate, keyed by the caller's name.
	/// </summary>
	private Dictionary<string, TasMessageReceiver> syncReceiverDic = new Dictionary<string, TasMessageReceiver>();

	private Dictionary<string, TasAsyncMessageReceiver> asyncReceiverDic = new Dictionary<string, TasAsyncMessageReceiver>();

	/// <summary>
	/// Filled only by RegisterDeclaredMethods from tagged TasMessageHandler methods, keyed by the
	/// attribute's MethodName.
	/// </summary>
	private Dictionary<string, MethodInfo> syncHandlerDic = new Dictionary<string, MethodInfo>();

	private Dictionary<string, MethodInfo> asyncHandlerDic = new Dictionary<string, MethodInfo>();

	public TasInternal()
	{
	}

	public static TasInternal GetInstance()
	{
		// The lock is taken on every call, even after the instance exists.
		lock (TasInternal.sync)
		{
			if (TasInternal.instance == null)
			{
				TasInternal.instance = new TasInternal();
			}
		}
		return TasInternal.instance;
	}

	public TasMessageHandler GetTasMessageHandler()
	{
		return this.tasMessageHandler;
	}

	/// <summary>
	/// A failed load is swallowed and leaves the field null, so the property returns null and the
	/// next access tries the load again.
	/// </summary>
	public AndroidJavaClass TasClass
	{
		get
		{
			if (this.tasClass == null)
			{
				try
				{
					this.tasClass = new AndroidJavaClass("com.fenreto.tas.Tas");
				}
				catch
				{
				}
			}
			return this.tasClass;
		}
	}

	public bool Init()
	{
		// This runs before the availability check, so it happens even when the Java class is
		// missing.
		Tas.Helpers.Singleton<TasMainThreadDispatcher>.Instance.Init();
		if (!this.IsAvailable())
		{
			return false;
		}
		bool initialized;
		lock (TasInternal.sync)
		{
			if (!this.isInitialized)
			{
				try
				{
					// The handler and reflection tables are built once only; a later Init after a
					// false result reuses them and retries only the Java initialize.
					if (this.tasMessageHandler == null)
					{
						this.tasMessageHandler = new TasMessageHandler();
						this.RegisterDeclaredMethods();
					}
					AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
					// If TasClass is null, this call throws and the catch below turns that into a
					// false result.
					initialized = this.TasClass.CallStatic<bool>("initialize", currentActivity, new TasSdkMessageHandler());
					this.isInitialized = initialized;
					UnityEngine.Debug.Log("[TAS SDK] Init Result : " + initialized);
				}
				catch
				{
					UnityEngine.Debug.Log("[TAS SDK] Can't find Tas SDK on Android. Stop Initializing");
					initialized = false;
				}
			}
			else
			{
				// Already initialized: reports success without calling Java again.
				initialized = true;
			}
		}
		return initialized;
	}

	public void RegisterDeclaredMethods()
	{
		// Without DeclaredOnly, inherited public methods are scanned as well.
		MethodInfo[] methods = typeof(TasMessageHandler).GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public);
		foreach (MethodInfo methodInfo in methods)
		{
			object[] customAttributes = methodInfo.GetCustomAttributes(true);
			// The attribute type must match exactly, so attributes derived from TasCustomAPI are
			// ignored.
			foreach (object attribute in customAttributes.Where(item => item.GetType().Equals(typeof(TasCustomAPI))))
			{
				TasCustomAPI tasCustomAPI = (TasCustomAPI)attribute;
				string methodName = tasCustomAPI.MethodName;
				if (string.IsNullOrEmpty(methodName))
				{
					UnityEngine.Debug.Log("[TAS SDK] Declared method(" + methodInfo.Name + ") has no name");
				}
				else if (methodInfo.ReturnType.Equals(typeof(TasResult)))
				{
					ParameterInfo[] parameters = methodInfo.GetParameters();
					// A sync handler must return TasResult and take exactly one string.
					if (parameters != null && parameters.Length == 1 && parameters[0].ParameterType.Equals(typeof(string)))
					{
						// The first method found under a name wins; GetMethods gives no guaranteed
						// order, so which duplicate is kept is not fixed.
						if (!this.syncHandlerDic.ContainsKey(methodName))
						{
							this.syncHandlerDic[methodName] = methodInfo;
						}
						else
						{
							UnityEngine.Debug.Log("[TAS SDK] Declared method(" + methodInfo.Name + ") is not registerd. already exist method with same name.");
						}
					}
					else
					{
						UnityEngine.Debug.Log("[TAS SDK] Declared method(" + methodInfo.Name + ") has invalid parameters");
					}
				}
				else if (methodInfo.ReturnType.Equals(typeof(IEnumerator)))
				{
					ParameterInfo[] parameters = methodInfo.GetParameters();
					// An async handler must return IEnumerator and take a long followed by a
					// string.
					if (parameters != null && parameters.Length == 2 && parameters[0].ParameterType.Equals(typeof(long)) && parameters[1].ParameterType.Equals(typeof(string)))
					{
						if (!this.asyncHandlerDic.ContainsKey(methodName))
						{
							this.asyncHandlerDic[methodName] = methodInfo;
						}
						else
						{
							UnityEngine.Debug.Log("[TAS SDK] Declared method(" + methodInfo.Name + ") is not registerd. already exist method with same name. ");
						}
					}
					else
					{
						UnityEngine.Debug.Log("[TAS SDK] Declared method(" + methodInfo.Name + ") has invalid parameters");
					}
				}
				else
				{
					UnityEngine.Debug.Log("[TAS SDK] Declared method(" + methodInfo.Name + ") has invalid return type");
				}
			}
		}
	}

	/// <summary>
	/// A valid receiver replaces any receiver already stored under the same name, and the method
	/// returns true. A null receiver, an empty name, an unavailable Java class or any other
	/// delegate type gives false.
	/// </summary>
	public bool RegisterDelegate<T>(string name, T receiver)
	{
		if (!this.IsAvailable())
		{
			UnityEngine.Debug.Log("fail to register receiver. Tas is unavailable");
		}
		else if (receiver == null)
		{
			UnityEngine.Debug.Log("fail to register receiver. receiver is null");
		}
		else if (string.IsNullOrEmpty(name))
		{
			UnityEngine.Debug.Log("fail to register receiver. receiver is null or empty");
		}
		else if (receiver.GetType().Equals(typeof(TasMessageReceiver)))
		{
			this.syncReceiverDic[name] = (receiver as TasMessageReceiver);
			return true;
		}
		else if (receiver.GetType().Equals(typeof(TasAsyncMessageReceiver)))
		{
			this.asyncReceiverDic[name] = (receiver as TasAsyncMessageReceiver);
			return true;
		}
		else
		{
			UnityEngine.Debug.Log("fail to register receiver. the receiver type is invalid");
		}
		return false;
	}

	/// <summary>
	/// Removal needs both the name and a matching delegate. Only the hash codes of the two
	/// delegates' Method values are compared and the target object is not, so any delegate over the
	/// same method removes the stored one.
	/// </summary>
	public bool UnregisterReceiver<T>(string name, T receiver)
	{
		if (!this.IsAvailable())
		{
			UnityEngine.Debug.Log("fail to unregister receiver. Tas is unavailable");
		}
		else if (receiver == null)
		{
			UnityEngine.Debug.Log("fail to unregister receiver. receiver is null");
		}
		else if (string.IsNullOrEmpty(name))
		{
			UnityEngine.Debug.Log("fail to unregister receiver. receiver is null or empty");
		}
		else if (receiver.GetType().Equals(typeof(TasMessageReceiver)))
		{
			TasMessageReceiver tasMessageReceiver;
			if (this.syncReceiverDic.TryGetValue(name, out tasMessageReceiver))
			{
				if (tasMessageReceiver.Method.GetHashCode().Equals((receiver as TasMessageReceiver).Method.GetHashCode()))
				{
					return this.syncReceiverDic.Remove(name);
				}
				UnityEngine.Debug.Log("fail to unregister receiver. the receiver dose not exist");
			}
			else
			{
				UnityEngine.Debug.Log("fail to unregister receiver. the name dose not exist");
			}
		}
		else if (receiver.GetType().Equals(typeof(TasAsyncMessageReceiver)))
		{
			TasAsyncMessageReceiver asyncMessageReceiver;
			if (this.asyncReceiverDic.TryGetValue(name, out asyncMessageReceiver))
			{
				if (asyncMessageReceiver.Method.GetHashCode().Equals((receiver as TasAsyncMessageReceiver).Method.GetHashCode()))
				{
					return this.asyncReceiverDic.Remove(name);
				}
				UnityEngine.Debug.Log("fail to unregister receiver. the receiver dose not exist");
			}
			else
			{
				UnityEngine.Debug.Log("fail to unregister receiver. the name dose not exist");
			}
		}
		else
		{
			UnityEngine.Debug.Log("fail to unregister receiver. the receiver type is invalid");
		}
		return false;
	}

	/// <summary>
	/// The four TryGet methods are plain dictionary lookups; a null name makes Dictionary throw
	/// ArgumentNullException.
	/// </summary>
	public bool TryGetSyncMessageReceiver(string receiverName, out TasMessageReceiver receiver)
	{
		return this.syncReceiverDic.TryGetValue(receiverName, out receiver);
	}

	public bool TryGetAsyncMessageReceiver(string receiverName, out TasAsyncMessageReceiver receiver)
	{
		return this.asyncReceiverDic.TryGetValue(receiverName, out receiver);
	}

	public bool TryGetSyncCustomAPIMethod(string apiName, out MethodInfo methodInfo)
	{
		return this.syncHandlerDic.TryGetValue(apiName, out methodInfo);
	}

	public bool TryGetAsyncCustomAPIMethod(string apiName, out MethodInfo methodInfo)
	{
		return this.asyncHandlerDic.TryGetValue(apiName, out methodInfo);
	}

	/// <summary>
	/// Runtime receiver names come first, then reflected handler names. A name in both tables
	/// appears twice; for example "login" registered both ways gives ["login", "login"].
	/// </summary>
	public ArrayList GetRegisteredSyncReceiverList()
	{
		List<string> list = new List<string>(this.syncReceiverDic.Keys);
		list.AddRange(this.syncHandlerDic.Keys);
		return new ArrayList(list);
	}

	public ArrayList GetRegisteredAsyncReceiverList()
	{
		List<string> list = new List<string>(this.asyncReceiverDic.Keys);
		list.AddRange(this.asyncHandlerDic.Keys);
		return new ArrayList(list);
	}

	/// <summary>
	/// The probe result is cached even when false, so a missing class is never looked up again for
	/// the life of the instance.
	/// </summary>
	private bool IsAvailable()
	{
		if (!this.isChecked)
		{
			try
			{
				new AndroidJavaClass("com.fenreto.tas.Tas");
				this.isAvailable = true;
			}
			catch
			{
				this.isAvailable = false;
			}
			this.isChecked = true;
		}
		return this.isAvailable;
	}

	/// <summary>
	/// Packs the three values into a TasAsyncResult, serializes it with JsonMapper and passes the
	/// JSON text to the Java "sendAsyncMessage"; if the class cannot be loaded it only logs.
	/// </summary>
	public void SendCoroutineProcessResult(bool isFinish, long key, string executionResult)
	{
		TasAsyncResult asyncResult = new TasAsyncResult(isFinish, key, executionResult);
		if (this.TasClass != null)
		{
			this.TasClass.CallStatic("sendAsyncMessage", JsonMapper.ToJson(asyncResult));
		}
		else
		{
			UnityEngine.Debug.Log("tasClass is null");
		}
	}

	/// <summary>
	/// Unlike SendCoroutineProcessResult, this drops the message without logging when the Java
	/// class cannot be loaded.
	/// </summary>
	public void SendMessage(int messageId, string result)
	{
		if (this.TasClass != null)
		{
			this.TasClass.CallStatic("sendMessage", messageId, result);
		}
	}
}
