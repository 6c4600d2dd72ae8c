/*
 * Loads the script file into a new virtual machine, then acts as a console shell that passes each
 * line read to the machine's Eval through Join. Script errors print a stack trace and the loop
 * continues; a missing file or the end of input ends the method.
 */
using nsjsdotnet;
using nsjsdotnet.Core;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
namespace TALDEREN.VM
{
    /// <summary>
    /// Runs a script file, then reads console lines until input ends, evaluating each one on the
    /// engine's thread.
    /// </summary>
    public class DesignTool
    {
        public void RunMathin(string path)
        {
            if (!File.Exists(path)) return;
            NSJSMemoryManagement.IdleValueCapacity = 10000;
            var machine = new NSJSVirtualMachine();
            NSJSException exception;
            machine.Run(new FileInfo(path), out exception);
            if (exception != null) exception.PrintStackTrace();

            while (true)
            {
                //显示d8提示符
                Console.Write("d8>");
                //读取用户输入
                var shellcode = Console.ReadLine();
                if (shellcode == null) break;
                // shellcode is declared inside the loop, so each callback captures its own line,
                // not a later one.
                machine.Join((e, k) =>
                {
                    NSJSException exception1;
                    machine.Eval(shellcode, out exception1);
                    if (exception1 != null) exception1.PrintStackTrace();
                });
            }
        }

    }
}
