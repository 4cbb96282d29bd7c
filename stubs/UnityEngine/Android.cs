// Stand-in for Unity's engine runtime (UnityEngine): the Android Java bridge, reaching registered .NET stand-ins.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    // Reaches the members of a wrapped .NET object (or, for static calls, of a registered type) by name.
    public class AndroidJavaObject
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;
        private readonly object target;
        private readonly Type type;

        internal AndroidJavaObject(object target, Type type)
        {
            this.target = target;
            this.type = type;
        }

        public T Get<T>(string fieldName) => Convert<T>(GetValue(target, BindingFlags.Instance, fieldName));
        public T Call<T>(string methodName, params object[] args) => Convert<T>(CallMethod(target, BindingFlags.Instance, methodName, args));
        public T GetStatic<T>(string fieldName) => Convert<T>(GetValue(null, BindingFlags.Static, fieldName));
        public void CallStatic(string methodName, params object[] args) => CallMethod(null, BindingFlags.Static, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(CallMethod(null, BindingFlags.Static, methodName, args));

        private object GetValue(object instance, BindingFlags kind, string name)
        {
            FieldInfo field = type.GetField(name, Any | kind);
            if (field == null)
                throw new AndroidJavaException("No field '" + name + "' in " + type.FullName);
            return field.GetValue(instance);
        }

        // Arguments are passed as they are to the method of that name taking that many.
        private object CallMethod(object instance, BindingFlags kind, string name, object[] args)
        {
            args = args ?? new object[0];
            foreach (MethodInfo method in type.GetMethods(Any | kind))
                if (method.Name == name && method.GetParameters().Length == args.Length)
                    return Engine.InvokeRethrow(method, instance, args);
            throw new AndroidJavaException("No method '" + name + "' with " + args.Length + " arguments in " + type.FullName);
        }

        private static T Convert<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T) (object) UnityHost.WrapJavaObject(value);
            return (T) value;
        }
    }

    // Works only for Java names the host registered: off-device no Java class exists.
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(null, Lookup(className))
        {
        }

        private static Type Lookup(string className)
        {
            Type type;
            lock (Engine.JavaClasses)
                if (Engine.JavaClasses.TryGetValue(className, out type))
                    return type;
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }

    // The Java side calls Invoke, which reaches the proxy's own method of that name (private too).
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            MethodInfo method = Engine.FindMethod(GetType(), methodName, args.Length);
            if (method == null)
                throw new AndroidJavaException("No method '" + methodName + "' in proxy " + GetType().FullName);
            return UnityHost.WrapJavaObject(Engine.InvokeRethrow(method, this, args));
        }
    }
}
