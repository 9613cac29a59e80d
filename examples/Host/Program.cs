// The host's part: loads the Risk of Ruina replacement, the rework and (with --scepter) the scepter
// replacement through the stand-in chainloader, builds the content packs, then runs a script of
// commands, printing each event the game reports with its time.
//
//     dotnet run --project examples/Host -- SCRIPT [--scepter] [--without-ruina]
using System;
using System.Collections.Generic;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args) => Run(args, Console.Out);

        public static int Run(string[] args, TextWriter output)
        {
            string script = null;
            bool scepter = false, withoutRuina = false;
            foreach (string arg in args)
            {
                if (arg == "--scepter") scepter = true;
                else if (arg == "--without-ruina") withoutRuina = true;
                else if (script == null) script = arg;
                else
                {
                    output.WriteLine("unexpected argument: " + arg);
                    return 2;
                }
            }
            if (script == null || !File.Exists(script))
            {
                output.WriteLine("usage: Host SCRIPT [--scepter] [--without-ruina]" + (script == null ? "" : " (no file " + script + ")"));
                return 2;
            }

            var session = new Session(output);
            session.Boot(!withoutRuina, scepter);
            string[] lines = File.ReadAllLines(script);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                if (line.Trim().Length == 0) continue;
                try
                {
                    session.Execute(line);
                }
                catch (CommandException e)
                {
                    output.WriteLine("line " + (i + 1) + ": " + e.Message);
                }
            }
            session.Close();
            return 0;
        }
    }

    /// <summary>A wrong command or argument; the script goes on with the next line.</summary>
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }
}
