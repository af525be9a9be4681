// Stands in for the installed APK: its manifest (package name, version name), its string
// resources and its assets, read from the resources embedded in the app's assembly
// (Properties/AndroidManifest.xml, Resources/values/strings.xml, Assets/<name>) and from its
// Resource designer (the nested class Resource+String maps ids to names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Headless
{
	internal sealed class AppPackage
	{
		const string ManifestName = "Properties/AndroidManifest.xml";
		const string StringsName = "Resources/values/strings.xml";
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		static AppPackage current;

		readonly Assembly assembly;
		readonly Dictionary<int, string> stringNames = new Dictionary<int, string>();
		readonly Dictionary<string, string> stringValues = new Dictionary<string, string>();

		public string PackageName { get; }
		public string VersionName { get; }

		/// <summary>The package of the activity the host launched last.</summary>
		public static AppPackage Current => current ?? throw new InvalidOperationException("No activity has been launched yet, so there is no app package.");

		public static void Install(Type activityType)
		{
			if (current == null || current.assembly != activityType.Assembly)
				current = new AppPackage(activityType);
		}

		AppPackage(Type activityType)
		{
			assembly = activityType.Assembly;

			XDocument manifest = ReadXml(ManifestName);
			if (manifest != null)
			{
				PackageName = (string)manifest.Root.Attribute("package");
				VersionName = (string)manifest.Root.Attribute(AndroidNs + "versionName");
			}

			Type designer = assembly.GetType(activityType.Namespace + ".Resource+String")
				?? assembly.GetTypes().FirstOrDefault(t => t.Name == "String" && t.DeclaringType?.Name == "Resource");
			if (designer != null)
			{
				foreach (FieldInfo field in designer.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					if (field.FieldType == typeof(int))
						stringNames[(int)field.GetValue(null)] = field.Name;
				}
			}

			XDocument strings = ReadXml(StringsName);
			if (strings != null)
			{
				foreach (XElement element in strings.Root.Elements("string"))
					stringValues[(string)element.Attribute("name")] = Unescape(element.Value);
			}
		}

		public string GetString(int id)
		{
			if (!stringNames.TryGetValue(id, out string name))
				throw new KeyNotFoundException($"Resources.NotFoundException: String resource ID #0x{id:x}");
			if (!stringValues.TryGetValue(name, out string value))
				throw new KeyNotFoundException($"Resources.NotFoundException: no <string name=\"{name}\"> in {StringsName}");
			return value;
		}

		public bool HasAsset(string name) => assembly.GetManifestResourceInfo("Assets/" + name) != null;

		XDocument ReadXml(string resourceName)
		{
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
				return stream == null ? null : XDocument.Load(stream);
		}

		/// <summary>Android's rules for a string value: runs of white space become one space
		/// unless quoted, and \n, \t, \', \", \\ and \uXXXX are escapes.</summary>
		static string Unescape(string raw)
		{
			string text = raw.Trim();
			if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
				text = text.Substring(1, text.Length - 2);
			else
				text = Regex.Replace(text, @"\s+", " ");

			var result = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c != '\\' || i + 1 == text.Length)
				{
					result.Append(c);
					continue;
				}
				char next = text[++i];
				if (next == 'n') result.Append('\n');
				else if (next == 't') result.Append('\t');
				else if (next == 'u' && i + 4 < text.Length)
				{
					result.Append((char)Convert.ToInt32(text.Substring(i + 1, 4), 16));
					i += 4;
				}
				else result.Append(next);
			}
			return result.ToString();
		}
	}
}
