using System;
using System.IO;

namespace Host
{
    /// <summary>
    /// The start: builds the scene and runs the typed lines from standard input or from the file given.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var session = new Session(Console.Out);
            if (args.Length > 0)
            {
                using (var reader = new StreamReader(args[0]))
                {
                    session.RunAll(reader);
                }
            }
            else
            {
                session.RunAll(Console.In);
            }
            return 0;
        }
    }
}
