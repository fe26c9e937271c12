using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Rapid.ApiExtensions.Swagger;
using Rapid.ApiExtensions.Properties;

namespace Rapid.ApiExtensions.Swagger
{
    /// <summary>
    /// Edits the host project file, creates wwwroot with the documentation page styles and a start
    /// page, and rewrites launch profiles. Every step only runs when the output directory lies
    /// under a "bin" folder next to a matching .csproj.
    /// </summary>
    internal class AutoConfig
    {
        public static void Init()
        {
            var host_name = Assembly.GetEntryAssembly().GetName().Name;
            var domain = AppContext.BaseDirectory;
            int bin = domain.LastIndexOf(Path.DirectorySeparatorChar + "bin");
            if (bin < 0) return;
            var host_path = domain[..bin];
            var csproj_path = Path.Combine(host_path, $"{host_name}.csproj");
            if (!File.Exists(csproj_path)) return;
            XDocument docProj;
            using (StreamReader stream = new(csproj_path))
                docProj = XDocument.Load(stream);
            // A multi-target project using TargetFrameworks has no TargetFramework element.
            _ = docProj.Root.Descendants("TargetFramework").FirstOrDefault()?.Value;
            // Ensure build of xml documentation file.
            {
                // Only the first PropertyGroup without a Condition is used. If there is none, no
                // documentation settings are added.
                var groupEl = docProj.Root.Elements("PropertyGroup").Where(e => e.Attribute("Condition") == null).FirstOrDefault();
                if (groupEl != null)
                {
                    // These two elements are added on every run, but they are only written to disk
                    // when toSave1 or toSave2 is true.
                    groupEl.Add(new XElement("GenerateDocumentationFile", "True"));
                    groupEl.Add(new XElement("DocumentationFile", $"{host_name}.xml"));
                }
            }
            // True only when no PropertyGroup has the exact Debug|AnyCPU condition. A group with
            // that condition but without NoWarn still counts as present.
            bool toSave1 = docProj.Root.Elements("PropertyGroup").Where(e => e.Attribute("Condition") != null).Any(e => e.Attribute("Condition").Value == "'$(Configuration)|$(Platform)'=='Debug|AnyCPU'") == false;
            if (toSave1)
            {
                var groupEl2 = new XElement("PropertyGroup");
                groupEl2.Add(new XAttribute("Condition", "'$(Configuration)|$(Platform)'=='Debug|AnyCPU'"));
                // Warning 1591 is the missing-XML-comment warning, which appears once
                // GenerateDocumentationFile is on.
                groupEl2.Add(new XElement("NoWarn", "1701;1702;1591"));
                docProj.Root.Add(groupEl2);
            }
            var folder_wwwroot = Path.Combine(host_path, "wwwroot");
            folder_wwwroot.CreateIfNotExists();
            // Ensure "wwwroot" folder is detected as web server root folder by Visual Studio, when not being published. It's because Visual Studio enumerantes only some folders inside project.
            bool toSave2 = docProj.Root.Descendants().Where(e => e.Name == "Folder").Where(e => e.Attribute("Include").Value == "wwwroot\\").Any() == false;
            if (toSave2)
            {
                var groupEl2 = new XElement("ItemGroup");
                var groupEl3 = new XElement("Folder");
                groupEl3.Add(new XAttribute("Include", "wwwroot\\"));
                groupEl2.Add(groupEl3);
                docProj.Root.Add(groupEl2);
            }
            // Copy xml documentation file to output directory.
            {
                // Added on every call, like the documentation elements above, so whether it
                // reaches disk depends on toSave1 or toSave2.
                var groupEl = new XElement("ItemGroup");
                var groupEl2 = new XElement("None");
                groupEl2.Add(new XAttribute("Update", $"{host_name}.xml"));
                groupEl2.Add(new XElement("CopyToOutputDirectory", "PreserveNewest"));
                groupEl.Add(groupEl2);
                docProj.Root.Add(groupEl);
            }
            // Save changes to project file if any.
            if (toSave1 || toSave2)
            {
                // FileMode.Create truncates the file, so the whole document is rewritten,
                // including the elements added on every call.
                using var fileS = new FileStream(csproj_path, FileMode.Create);
                docProj.Save(fileS);
            }
            var folder_swagger = Path.Combine(folder_wwwroot, "swagger-ui");
            folder_swagger.CreateIfNotExists();
            var path = Path.Combine(folder_swagger, "custom.css");
            // custom.css.map is only written together with custom.css. If only the map is missing,
            // it is not recreated.
            if (!File.Exists(path))
            {
                var content = Resources.custom;
                File.WriteAllText(path, content);
                var path2 = Path.Combine(folder_swagger, "custom.css.map");
                var content2 = Resources.custom_css;
                File.WriteAllText(path2, content2);
            }
            path = Path.Combine(folder_swagger, "redoc.css");
            if (!File.Exists(path))
            {
                var content = Resources.redoc;
                File.WriteAllText(path, content);
            }
            path = Path.Combine(folder_wwwroot, "index.html");
            if (!File.Exists(path))
            {
                var content = Resources.index;
                File.WriteAllBytes(path, content);
            }
            // Editing: profiles\IIS Express\launchUrl; profiles\http\launchUrl; profiles\https\launchUrl; profiles\Docker\launchUrl.
            path = Path.Combine(host_path, "Properties", "launchSettings.json");
            if (File.Exists(path))
            {
                bool toSave = false;
                var content_launchSettings_Load = File.ReadAllText(path);
                dynamic jsonLaunchSettings = JsonConvert.DeserializeObject(content_launchSettings_Load);
                // launchUrl for IIS Express
                var value1 = jsonLaunchSettings.profiles["IIS Express"];
                // The interpolation turns a missing or null launchUrl into "", so only profiles
                // with a non-empty launchUrl are cleared and marked for saving.
                if (value1 != null && $"{value1.launchUrl}" != "")
                {
                    value1.launchUrl = "";
                    toSave = true;
                }
                // launchUrl for http
                var value2 = jsonLaunchSettings.profiles["http"];
                if (value2 != null && $"{value2.launchUrl}" != "")
                {
                    value2.launchUrl = "";
                    toSave = true;
                }
                // launchUrl for https
                var value3 = jsonLaunchSettings.profiles["https"];
                if (value3 != null && $"{value3.launchUrl}" != "")
                {
                    value3.launchUrl = "";
                    toSave = true;
                }
                // launchUrl for docker
                var value4 = jsonLaunchSettings.profiles["Docker"];
                if (value4 != null && $"{value4.launchUrl}" != "{Scheme}://{ServiceHost}:{ServicePort}/api/index.html")
                {
                    value4.launchUrl = "{Scheme}://{ServiceHost}:{ServicePort}/api/index.html";
                    toSave = true;
                }
                if (toSave)
                {
                    // Written without indentation, so the saved launchSettings.json ends up on a
                    // single line.
                    var content_launchSettings_Save = JsonConvert.SerializeObject(jsonLaunchSettings);
                    File.WriteAllText(path, content_launchSettings_Save);
                }
            }
            return;
        }
    }
}
