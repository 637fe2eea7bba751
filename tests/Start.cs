using System;
using System.IO;
using System.Reflection;
using eSignAnyWhere_SampleCode;

namespace SampleCode.Tests
{
    /// <summary>
    /// Runs the program from its start, as `SampleCode.exe NAME [args]` does, from the test
    /// output folder (tests/bin/Debug), where the samples' ..\..\..\ paths reach the repo root.
    /// </summary>
    static class Start
    {
        public static string Run(params string[] args)
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(Start).Assembly.Location));
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            Console.SetIn(new StringReader(""));
            try
            {
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
