/*
 * Runs the tool: loads the switches, then carries out each requested action in a fixed order,
 * SaveToSSO, GenerateClass, GenerateAssembly, CopyFromSSO. Several actions can run in one call;
 * for example "/SaveToSSO /CopyFromSSO" saves first and then copies. Each action first checks its
 * required switches, and a missing one throws ApplicationException, which stops the run after any
 * earlier actions have already finished.
 */
using System;
using System.Linq;
using SSOConfig;

namespace SSOConfigTool.Console
{
    class Program
    {
        /// <summary>
        /// These names are the exact, case-sensitive dictionary keys, so "/configfilepath=x" would
        /// not match ConfigFilePath.
        /// </summary>
        private struct Switches
        {
            public const string ConfigFilePath = "ConfigFilePath";
            public const string SaveToSSO = "SaveToSSO";
            public const string GenerateClass = "GenerateClass";
            public const string GenerateAssembly = "GenerateAssembly";
            public const string CopyFromSSO = "CopyFromSSO";
            public const string ClassPath = "ClassPath";
            public const string AssemblyName = "AssemblyName";
            public const string ApplicationName = "ApplicationName";
            public const string Namespace = "Namespace";
        }

        /// <summary>
        /// These getters throw KeyNotFoundException when the switch is absent, which is why each
        /// action calls EnsureSwitch before reading them.
        /// </summary>
        private static string ConfigFilePath { get { return ArgumentHelper.GetArgument(Switches.ConfigFilePath); } }
        private static string ClassPath { get { return ArgumentHelper.GetArgument(Switches.ClassPath); } }
        private static string AssemblyName { get { return ArgumentHelper.GetArgument(Switches.AssemblyName); } }
        private static string ApplicationName { get { return ArgumentHelper.GetArgument(Switches.ApplicationName); } }
        private static string Namespace { get { return ArgumentHelper.GetArgument(Switches.Namespace); } }

        /// <summary>
        /// Action flags depend only on whether the switch is present; any value given with it is
        /// ignored.
        /// </summary>
        private static bool SaveToSSO { get { return ArgumentHelper.HasArgument(Switches.SaveToSSO); } }
        private static bool GenerateClass { get { return ArgumentHelper.HasArgument(Switches.GenerateClass); } }
        private static bool GenerateAssembly { get { return ArgumentHelper.HasArgument(Switches.GenerateAssembly); } }
        private static bool CopyFromSSO { get { return ArgumentHelper.HasArgument(Switches.CopyFromSSO); } }
        
        static void Main(string[] args)
        {
            ArgumentHelper.LoadArguments(args);

            if (SaveToSSO)
            {
                EnsureSwitch(Switches.ConfigFilePath);

                SSOApplication application = SSOApplication.LoadFromXml(ConfigFilePath);
                application.SaveToSSO();
            }

            if(GenerateClass)
            {
                EnsureSwitch(Switches.ClassPath);
                EnsureSwitch(Switches.Namespace);
                
                // The application comes from a file or from SSO, depending on which switch
                // GetApplication finds.
                SSOApplication application = GetApplication();
                ConfigTool.GenerateClass(application, Namespace, ClassPath);
            }

            if(GenerateAssembly)
            {
                EnsureSwitch(Switches.AssemblyName);
                EnsureSwitch(Switches.Namespace);

                SSOApplication application = GetApplication();
                ConfigTool.GenerateAssembly(application, Namespace, AssemblyName);
            }

            if (CopyFromSSO)
            {
                EnsureSwitch(Switches.ApplicationName);
                EnsureSwitch(Switches.ConfigFilePath);

                SSOApplication application = SSOApplication.LoadFromSSO(ApplicationName);
                application.SaveToXml(ConfigFilePath);
            }
        }

        private static SSOApplication GetApplication()
        {
            EnsureAnySwitch(Switches.ConfigFilePath, Switches.ApplicationName);

            SSOApplication application = null;
            // When both switches are given, the file wins: "/ConfigFilePath=a.xml
            // /ApplicationName=App" loads from a.xml.
            if (ArgumentHelper.HasArgument(Switches.ConfigFilePath))
                application = SSOApplication.LoadFromXml(ConfigFilePath);
            else
                application = SSOApplication.LoadFromSSO(ApplicationName);

            return application;
        }

        private static void EnsureSwitch(string argumentName)
        {
            if(!ArgumentHelper.HasArgument(argumentName))
                throw new ApplicationException(string.Format("{0} argument required", argumentName));
        }

        private static void EnsureAnySwitch(params string[] argumentNames)
        {
            foreach (string argument in argumentNames)
            {
                if (ArgumentHelper.HasArgument(argument))
                    return;
            }

            // Lists every accepted name, e.g. "Missing argument: ConfigFilePath, ApplicationName".
            throw new ApplicationException(string.Format("Missing argument: {0}", string.Join(", ", argumentNames)));
        }
    }
}
