using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using eSignAnyWhere_SampleCode;
using StandInServer;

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
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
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

        static int port = 8180;

        /// <summary>
        /// Starts a stand-in server on a port of its own and points the program's setting at it.
        /// </summary>
        public static Server StandIn(string organizationKey = Server.DefaultOrganizationKey)
        {
            var server = new Server(++port, organizationKey, Server.DefaultUserLoginName, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates"));
            server.Start();
            eSignAnyWhere_SampleCode.Properties.Settings.Default["eSawUrl"] = "http://localhost:" + port;
            return server;
        }

        /// <summary>
        /// The envelope id that a sample printed.
        /// </summary>
        public static string EnvelopeId(string output)
        {
            return Regex.Match(output, @"EnvelopeÍD: (\S+)").Groups[1].Value;
        }

        /// <summary>
        /// Signs a workstep on the sign page, as a signer's browser does.
        /// </summary>
        public static string Sign(string workstepId)
        {
            return new WebClient().UploadString(Program.eSawUrl + "/Sign.aspx?WorkstepID=" + workstepId, "");
        }
    }
}
