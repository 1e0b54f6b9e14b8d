using System;
using System.Reflection;
using System.Threading;

static partial class Closures
{
    /// <summary>
    /// Start gate: loads every assembly the program references, on a worker thread of its own.
    /// False when one of them cannot be loaded, so the program does not start half-installed.
    /// </summary>
    internal static bool LoadReferencedAssemblies()
    {
        var check = new BoolHolder();
        var holder = new ThreadHolder();
        holder.worker = () =>
        {
            try
            {
                foreach (AssemblyName name in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
                    Assembly.Load(name);
                check.result = true;
            }
            catch (Exception ex)
            {
                holder.error = ex;
                check.result = false;
            }
        };
        var thread = new Thread(holder.worker);
        thread.Start();
        thread.Join();
        return check.result == true;
    }
}
