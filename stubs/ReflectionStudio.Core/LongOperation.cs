// Stand-in for the host shell's busy marker (ReflectionStudio.Core): it marks nothing.
using System;

namespace ReflectionStudio.Core.Helpers
{
    public class LongOperation : IDisposable
    {
        public LongOperation(object owner, string message)
        {
        }

        public void Dispose()
        {
        }
    }
}
