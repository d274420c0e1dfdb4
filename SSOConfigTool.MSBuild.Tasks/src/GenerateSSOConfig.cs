/*
 * Provides three MSBuild tasks that move an SSO application definition between an XML file, the
 * SSO store and generated code. GenerateSSOConfig loads the application from the XML file when
 * ConfigFilePath is set, otherwise from SSO by SSOApplicationName. It then generates either an
 * assembly or a class into OutputPath under TargetNamespace, chosen by the Generate text.
 * ExportSSOApplication copies an application from SSO to XML, and CreateSSOApplication copies one
 * from XML into SSO. Each task reports failure by returning false when loading yields null.
 */
using System;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using SSOConfig;
using SSOConfigTool;

namespace SSOConfigTool.MSBuild.Tasks
{
    public class GenerateSSOConfig : Task
    {
        public enum GenerateMode
        {
            /// <summary>
            /// Null marks _mode as not yet parsed. A Generate value of "Null" also parses to it,
            /// and Execute then fails through the default case.
            /// </summary>
            Null,
            Assembly,
            Class
        }

        #region Private properties

        private GenerateMode _mode = GenerateMode.Null;

        #endregion

        #region Task parameters

        private string _generate;
        [Required]
        public string Generate
        {
            get { return _generate; }
            set { _generate = value; }
        }

        private string _configFilePath;
        public string ConfigFilePath
        {
            get { return _configFilePath; }
            set { _configFilePath = value; }
        }

        private string _ssoApplicationName;
        public string SSOApplicationName
        {
            get { return _ssoApplicationName; }
            set { _ssoApplicationName = value; }
        }

        private string _outputPath;
        [Required]
        public string OutputPath
        {
            get { return _outputPath; }
            set { _outputPath = value; }
        }

        private string _targetNamespace;
        [Required]
        public string TargetNamespace
        {
            get { return _targetNamespace; }
            set { _targetNamespace = value; }
        }
        #endregion

        private GenerateMode Mode
        {
            get
            {
                if (_mode == GenerateMode.Null)
                {
                    // Enum.Parse is case-sensitive here, so "Class" selects Class while "class" or
                    // an unknown name throws instead of returning false. The result is cached, so
                    // Generate is parsed only on the first access.
                    _mode = (GenerateMode)Enum.Parse(typeof(GenerateMode), Generate);
                }
                return _mode;
            }
        }

        public override bool Execute()
        {
            var success = true;
            // The application is loaded before Mode is read, so an invalid Generate value only
            // surfaces after a successful load.
            var application = GetApplication();
            success = application != null;
            if (success)
            {
                switch (Mode)
                {
                    case (GenerateMode.Assembly):
                        ConfigTool.GenerateAssembly(application, TargetNamespace, OutputPath);
                        break;
                    case (GenerateMode.Class):
                        ConfigTool.GenerateClass(application, TargetNamespace, OutputPath);
                        break;
                    default:
                        // Reached only for GenerateMode.Null. It returns false without logging
                        // anything.
                        success = false; break;
                }
            }
            return success;
        }

        private SSOApplication GetApplication()
        {
            SSOApplication application = null;
            // ConfigFilePath takes precedence over SSOApplicationName. When both are null or
            // empty, nothing is loaded and the error below is logged.
            if (!string.IsNullOrEmpty(ConfigFilePath))
            {
                application = SSOApplication.LoadFromXml(ConfigFilePath);
            }
            else if (!string.IsNullOrEmpty(SSOApplicationName))
            {
                application = SSOApplication.LoadFromSSO(SSOApplicationName);
            }
            if (application == null)
            {
                Log.LogError("GenerateSSOConfig: unable to load SSO Application");
            }
            return application;
        }
    }
    public class ExportSSOApplication : Task
    {
        private string _ssoApplicationName;
        [Required]
        public string SSOApplicationName
        {
            get { return _ssoApplicationName; }
            set { _ssoApplicationName = value; }
        }

        private string _configFilePath;
        [Required]
        public string ConfigFilePath
        {
            get { return _configFilePath; }
            set { _configFilePath = value; }
        }
        public override bool Execute()
        {
            var success = true;
            var application = SSOApplication.LoadFromSSO(SSOApplicationName);
            // Unlike GenerateSSOConfig, a null application here logs no error and only makes
            // Execute return false.
            success = application != null;
            if (success)
            {
                application.SaveToXml(ConfigFilePath);
            }

            return success;
        }
    }

    public class CreateSSOApplication : Task
    {
        private string _configFilePath;
        [Required]
        public string ConfigFilePath
        {
            get { return _configFilePath; }
            set { _configFilePath = value; }
        }

        public override bool Execute()
        {
            var success = true;
            var application = SSOApplication.LoadFromXml(ConfigFilePath);
            // The application is written to SSO only when the XML load produced an application.
            success = application != null;
            if (success)
            {
                application.SaveToSSO();
            }
            return success;
        }
    }
}
