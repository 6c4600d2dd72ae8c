// Stand-in for the nsjsdotnet V8 binding: the JavaScript runs on Jint.
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Runtime;
using Jint.Runtime.Interop;
using System;
using System.Collections.Generic;
using System.IO;

namespace nsjsdotnet
{
    public delegate void NSJSFunctionCallback2(NSJSFunctionCallbackInfo info);

    public static class NSJSMemoryManagement
    {
        public static int IdleValueCapacity { get; set; }
    }

    public class NSJSException : Exception
    {
        public NSJSException(Exception inner) : base(inner.Message, inner) { }

        public void PrintStackTrace()
        {
            var js = InnerException as JavaScriptException;
            Console.WriteLine(js == null ? InnerException.ToString() : js.Error + Environment.NewLine + js.JavaScriptStackTrace);
        }
    }

    public class NSJSVirtualMachine
    {
        internal readonly Engine Engine = new Engine();

        public NSJSObject Global => new NSJSObject(this, Engine.Global);

        internal JsValue Try(Func<JsValue> action, out NSJSException exception)
        {
            exception = null;
            try { return action(); }
            catch (Exception e) { exception = new NSJSException(e); return null; }
        }

        public void Run(FileInfo file, out NSJSException exception) =>
            Try(() => Engine.Evaluate(File.ReadAllText(file.FullName), file.Name), out exception);

        public void Run(FileInfo file)
        {
            Run(file, out var exception);
            if (exception != null) throw exception;
        }

        public void Eval(string code, out NSJSException exception) => Try(() => Engine.Evaluate(code), out exception);

        public void Join(Action<NSJSVirtualMachine, object> callback)
        {
            lock (this) callback(this, null);
        }
    }

    public class NSJSValue
    {
        internal readonly NSJSVirtualMachine Machine;
        internal readonly JsValue Value;

        internal NSJSValue(NSJSVirtualMachine machine, JsValue value)
        {
            Machine = machine;
            Value = value;
        }
    }

    public class NSJSObject : NSJSValue
    {
        internal NSJSObject(NSJSVirtualMachine machine, JsValue value) : base(machine, value) { }

        public NSJSValue Get(string name)
        {
            var value = Value.AsObject().Get(name);
            return value is Function ? new NSJSFunction(Machine, value) : new NSJSValue(Machine, value);
        }

        public void Set(string name, NSJSFunctionCallback2 callback) =>
            Value.AsObject().Set(name, new ClrFunction(Machine.Engine, name, (self, args) =>
            {
                var info = new NSJSFunctionCallbackInfo(Machine, args);
                callback(info);
                return info.ReturnValue;
            }));
    }

    public class NSJSFunction : NSJSObject
    {
        internal NSJSFunction(NSJSVirtualMachine machine, JsValue value) : base(machine, value) { }

        public NSJSValue Call(string[] args, out NSJSException exception)
        {
            var result = Machine.Try(() => Machine.Engine.Invoke(Value, args), out exception);
            return result == null ? null : new NSJSValue(Machine, result);
        }
    }

    public class NSJSFunctionCallbackInfo
    {
        readonly NSJSVirtualMachine machine;
        readonly JsValue[] args;
        internal JsValue ReturnValue = JsValue.Undefined;

        internal NSJSFunctionCallbackInfo(NSJSVirtualMachine machine, JsValue[] args)
        {
            this.machine = machine;
            this.args = args;
        }

        public int Length => args.Length;

        public NSJSValue this[int index] => new NSJSValue(machine, args[index]);

        public void SetReturnValue(bool value) => ReturnValue = value;

        public void SetReturnValue(string value) => ReturnValue = value ?? JsValue.Null;
    }
}

namespace nsjsdotnet.Core
{
    public static class NSJSPinnedCollection
    {
        static readonly List<object> pinned = new List<object>();

        public static T Pinned<T>(T value)
        {
            lock (pinned) pinned.Add(value);
            return value;
        }
    }

    public static class ValueAuxiliary
    {
        public static string ToString(NSJSValue value) =>
            value.Value.IsNull() || value.Value.IsUndefined() ? null : TypeConverter.ToString(value.Value);
    }
}
