// Host stand-in: the native halves of SharpZalvabexBase (language, performance meter, jobs, tasks, logger, crash report).
using System;

namespace SharpZalvabexBase
{
    internal static unsafe class Module1
    {
        public static void frg(zalvabexBase.Locale.LANGUAGEID id) { }
        public static void fnc(void* period) { }
    }

    public struct nativeJob { }
    public struct nativeLogger { }
    public struct subTask { }

    partial class ManagedCrash
    {
        public static void report(Exception exp)
        {
            Console.Error.WriteLine(exp);
        }
    }

    partial class Task
    {
        public virtual void initialize() { }
        public virtual void finalize() { }
        public virtual void update(float elapsed) { }
    }

    partial class PerformanceMeter
    {
        static private IntPtr begin(string name, System.Drawing.Color color)
        {
            return IntPtr.Zero;
        }
    }

    partial class Logger
    {
        // The native side holds the logger through handle; releasing it unhooks the output.
        public void Release()
        {
            if (handle.IsAllocated) handle.Free();
        }
    }
}
