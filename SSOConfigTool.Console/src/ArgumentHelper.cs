/*
 * Parses command-line switches into a static dictionary that the rest of the program reads by
 * name, and prints usage text when asked. LoadArguments must run before GetArgument or HasArgument
 * are called. Every lookup goes against the same shared dictionary, so keys are matched exactly
 * and case-sensitively.
 */
using System;
using System.Collections.Generic;

namespace SSOConfigTool.Console
{
    public class ArgumentHelper
    {
        /// <summary>
        /// Static and never cleared, so calling LoadArguments twice with the same switch makes Add
        /// throw on the duplicate key.
        /// </summary>
        public static Dictionary<string, string> Arguments = new Dictionary<string, string>();

        public static void LoadArguments(string[] args)
        {
            // A lone argument containing "?" (such as "/?" or "-?") prints usage and leaves the
            // dictionary empty, so no action switch is then found.
            if (args.Length == 1 && args[0].IndexOf("?") > -1)
            {
                ShowUsage();
                return;
            }

            // Arguments that do not start with "-" or "/" are skipped without error.
            foreach (string arg in args)
            {
                // Any switches passed?                    
                if ((arg.StartsWith("-") || arg.StartsWith("/")) && !arg.Equals("/?"))
                {
                    // String is a switch, so decipher it as a switch=argument pair
                    string[] splitArg = arg.Substring(1).Split('=');
                    // Anything other than exactly one "=" gives an empty value: "/Namespace" and
                    // "/Path=a=b" both store their first part with string.Empty.
                    if (splitArg.Length == 2)
                        // Switch value passed... switch=argument
                        Arguments.Add(splitArg[0], splitArg[1]);
                    else
                        // No argument value for that switch.
                        Arguments.Add(splitArg[0], string.Empty);
                }
                else if (arg.Equals("/?"))
                {
                    // Reached only when "/?" comes with other arguments, since a lone "/?"
                    // returned above.
                    Arguments.Add("?", "?");
                }
            }
        }

        public static string GetArgument(string switchName)
        {
            // Throws KeyNotFoundException when the switch was not passed, so callers check
            // HasArgument first.
            return Arguments[switchName];
        }

        public static bool HasArgument(string switchName)
        {
            return Arguments.ContainsKey(switchName);
        }

        private static void ShowUsage()
        {
            System.Console.WriteLine("Usage: SSOConfigTool.Console <action> <switches>");
            System.Console.WriteLine("Switches are written -name=value or /name=value; an action takes no value.");
            System.Console.WriteLine();
            System.Console.WriteLine("  /SaveToSSO /ConfigFilePath=<file>");
            System.Console.WriteLine("      Replaces the SSO application of that name with the one in the file.");
            System.Console.WriteLine("  /CopyFromSSO /ApplicationName=<name> /ConfigFilePath=<file>");
            System.Console.WriteLine("      Writes the SSO application to the file.");
            System.Console.WriteLine("  /GenerateClass /ClassPath=<file> /Namespace=<namespace> (/ConfigFilePath=<file> | /ApplicationName=<name>)");
            System.Console.WriteLine("      Writes a C# class that reads each field's value from SSO.");
            System.Console.WriteLine("  /GenerateAssembly /AssemblyName=<file> /Namespace=<namespace> (/ConfigFilePath=<file> | /ApplicationName=<name>)");
            System.Console.WriteLine("      Compiles that class into an assembly.");
        }
    }
}
