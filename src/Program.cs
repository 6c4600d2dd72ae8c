/*
 * Starts a script engine from the file named by the first argument and exposes the static cache to
 * scripts as the global functions SaveCached and GetCached. It then evaluates console lines until
 * input ends. Each line goes through the engine's Join and runs by calling the script's own global
 * eval. Errors print a stack trace and the loop continues.
 */
using System;
using System.IO;
using System.Windows.Forms;
using nsjsdotnet;
using nsjsdotnet.Core;


namespace TALDEREN.VM
{
    /// <summary>
    /// NSJS入口程序
    /// </summary>
    public class Program
    {
        /// <summary>
        /// eval is looked up on the global object at every call, so whatever function it holds at
        /// that moment receives the line as its only argument.
        /// </summary>
        public static NSJSValue eval(NSJSVirtualMachine machine,string shellcode, out NSJSException exception)
        {
            var function = (NSJSFunction)machine.Global.Get("eval");
            return function.Call(new[] { shellcode }, out exception);
        }

        [MTAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var path = args.Length > 0 ? args[0] : null;
            // File.Exists returns false for null, so running with no arguments exits at once.
            if (!File.Exists(path)) return; //如果指定脚本不存在,则不执行
            NSJSMemoryManagement.IdleValueCapacity = 10000;
            var machine = new NSJSVirtualMachine();
            machine.Run(new FileInfo(path));
            machine.Join((sender, e) => {
                PinnedSaveCached("SaveCached",machine);
                PinnedGetCached("GetCached", machine);
            });

            while (true)
            {
                //显示d8提示符
                Console.Write("d8>");
                //读取用户输入
                var shellcode = Console.ReadLine();
                if (shellcode == null) break;
                machine.Join((e, k) =>
                {
                    eval(machine, shellcode, out var exception1);
                    if (exception1 != null) exception1.PrintStackTrace();
                });
            }
        }

        private static void PinnedSaveCached(string methodname,NSJSVirtualMachine machine)
        {
            NSJSObject value = machine.Global;
            // The callback is wrapped by Pinned, and that returned delegate, not the raw one, is
            // what the global property holds.
            NSJSFunctionCallback2 myfun = NSJSPinnedCollection.Pinned(new NSJSFunctionCallback2(InternalJavaScriptInvokeSaveCached));
            value.Set(methodname, myfun);
        }

        private static void InternalJavaScriptInvokeSaveCached(NSJSFunctionCallbackInfo info)
        {
            string[] strings = new string[info.Length];
            for (int i = 0; i < strings.Length; i++)
            {
                strings[i] = ValueAuxiliary.ToString(info[i]);
            }
            // A missing argument reads as undefined (null); without a key nothing is saved.
            string key = strings.Length > 0 ? strings[0] : null;
            string data = strings.Length > 1 ? strings[1] : null;
            // The && skips the store when no key resolved: SaveCached() returns false, while
            // SaveCached("a") stores null under "a" and returns true.
            info.SetReturnValue(key != null && MemeryCached.CachedInfo(key, data));
        }

        private static void PinnedGetCached(string methodname, NSJSVirtualMachine machine)
        {
            NSJSObject value = machine.Global;
            NSJSFunctionCallback2 myfun = NSJSPinnedCollection.Pinned(new NSJSFunctionCallback2(InternalJavaScriptInvokeGetCached));
            value.Set(methodname, myfun);
        }

        private static void InternalJavaScriptInvokeGetCached(NSJSFunctionCallbackInfo info)
        {
            string[] strings = new string[info.Length];
            for (int i = 0; i < strings.Length; i++)
            {
                strings[i] = ValueAuxiliary.ToString(info[i]);
            }
            string key = strings.Length > 0 ? strings[0] : null;
            // A missing argument and an unknown key both give null.
            info.SetReturnValue(key == null ? null : MemeryCached.GetCachedInfo(key));
        }
    }
}
