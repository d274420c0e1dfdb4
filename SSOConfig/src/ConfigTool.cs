/*
 * Turns an SSOApplication into C# source for a static class with one property per field, then
 * either writes that source to a file or compiles it with Roslyn into a DLL. Both public methods
 * build their source through BuildClass, so the file and the assembly hold the same code. Each
 * property getter calls SSOApplication.LoadFromSSO with the application's name and casts
 * GetFieldValue to the field's type. ToIdentifier is used only for the class and property names,
 * while the names passed at run time stay the original strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using SSOConfig;

namespace SSOConfigTool
{
	public class ConfigTool
	{
		public static void GenerateClass(SSOApplication application, string targetNamespace, string classPath)
		{
			File.WriteAllText(classPath, BuildClass(application, targetNamespace));
		}

		public static void GenerateAssembly(SSOApplication application, string targetNamespace, string assemblyPath)
		{
			// System.Runtime.dll is looked up beside the core library. The SSOConfig assembly is
			// referenced because every generated getter calls SSOApplication. A field type from
			// any other assembly would not resolve, and Emit would then fail.
			string frameworkPath = Path.GetDirectoryName(typeof(object).Assembly.Location);
			MetadataReference[] references = new MetadataReference[]
			{
				MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
				MetadataReference.CreateFromFile(Path.Combine(frameworkPath, "System.Runtime.dll")),
				MetadataReference.CreateFromFile(typeof(SSOApplication).Assembly.Location)
			};

			// The assembly is named after the output file, so Contoso.Orders.dll gives an assembly
			// named Contoso.Orders.
			CSharpCompilation compilation = CSharpCompilation.Create(Path.GetFileNameWithoutExtension(assemblyPath),
				new SyntaxTree[] { CSharpSyntaxTree.ParseText(BuildClass(application, targetNamespace)) },
				references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

			EmitResult result = compilation.Emit(assemblyPath);
			if (!result.Success)
			{
				// Only errors go into the message; warnings alone leave Success true.
				string errors = string.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error));
				throw new ApplicationException(string.Format("Could not compile assembly: {0}, errors: {1}", assemblyPath, errors));
			}
		}

		private static string BuildClass(SSOApplication application, string targetNamespace)
		{
			// Each property reads the field's current value from SSO, not the value it had when generated
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("namespace {0}\n{{\n", targetNamespace);
			sb.AppendFormat("\tpublic static class {0}\n\t{{\n", ToIdentifier(application.Name));
			foreach (Field f in application.Fields)
			{
				// f.Type is pasted in as written after global::, so it must be a fully qualified
				// name such as System.Int32, or the generated code will not compile.
				sb.AppendFormat("\t\tpublic static global::{0} {1}\n\t\t{{\n", f.Type, ToIdentifier(f.Name));
				// FormatLiteral with quoting on makes each name a quoted, escaped C# literal, so a
				// name holding a quote or backslash still compiles.
				sb.AppendFormat("\t\t\tget {{ return (global::{0}) global::SSOConfig.SSOApplication.LoadFromSSO({1}).GetFieldValue({2}); }}\n\t\t}}\n",
					f.Type, SymbolDisplay.FormatLiteral(application.Name, true), SymbolDisplay.FormatLiteral(f.Name, true));
			}
			sb.Append("\t}\n}\n");
			return sb.ToString();
		}

		private static string ToIdentifier(string name)
		{
			StringBuilder sb = new StringBuilder(name.Length);
			for (int i = 0; i < name.Length; i++)
			{
				// A digit may continue an identifier but not start one, so "2nd Try" becomes
				// _nd_Try.
				bool valid = i == 0 ? SyntaxFacts.IsIdentifierStartCharacter(name[i]) : SyntaxFacts.IsIdentifierPartCharacter(name[i]);
				sb.Append(valid ? name[i] : '_');
			}
			return sb.ToString();
		}
	}
}
