using System;

namespace Rainbow
{
    public static class Global
    {
        /// <summary>
        /// True when the program runs on the Mono runtime.
        /// </summary>
        public static bool IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
