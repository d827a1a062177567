// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): diagnostic trace output.
using System.Diagnostics;

namespace JalraLia.NET.Common.Utils
{
    public static class Tracer
    {
        public static void TraceWrite(string text, bool flush = true)
        {
            Trace.WriteLine(text);
            if (flush)
                Trace.Flush();
        }
    }
}
