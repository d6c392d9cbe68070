// Stand-in for the Java.Lang / Java.Interop / Android.Runtime parts of .NET for Android's binding.
using System;
using System.Linq;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)(object)instance;
    }
}

namespace Java.Interop
{
    public interface IJavaPeerable { }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public Class Class => Class.FromType(GetType());
        /// <summary>
        /// Does nothing in this stub; the binding's Dispose releases the reference to the Java
        /// peer.
        /// </summary>
        public virtual void Dispose() { }
        /// <summary>
        /// Gives the .NET type name in this stub, whereas the binding returns the Java object's
        /// toString().
        /// </summary>
        public override string ToString() => base.ToString();
    }

    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action handler;
        public Runnable(Action handler) { this.handler = handler; }
        public void Run() => handler();
    }

    public sealed class Class : Object
    {
        public Type Type { get; }
        private Class(Type type) { Type = type; }
        public static Class FromType(Type type) => new Class(type);
        /// <summary>The Java name: the one a component attribute gives (as .NET for Android registers it), else the type's.</summary>
        public string CanonicalName =>
            (Type.GetCustomAttributes(typeof(Android.App.ServiceAttribute), false).FirstOrDefault() as Android.App.ServiceAttribute)?.Name ?? Type.FullName?.Replace('+', '.');
        public string Name => Type.FullName;
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}
