using System;

namespace Play
{
    public static class Program
    {
        /// <summary>The save folder is the first argument, "save" in the working folder by default.</summary>
        public static void Main(string[] args)
        {
            new Host(args.Length > 0 ? args[0] : "save").Run(Console.In);
        }
    }
}
