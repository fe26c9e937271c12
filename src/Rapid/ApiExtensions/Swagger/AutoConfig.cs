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
            var baseDirectory = AppContext.BaseDirectory;
            int bin = baseDirectory.LastIndexOf(Path.DirectorySeparatorChar + "bin");
            if (bin < 0) return;
            var host_path = baseDirectory[..bin];
            var csproj_path = Path.Combine(host_path, $"{host_name}.csproj");
            if (!File.Exists(csproj_path)) return;
            XDocument docProj;
            using (StreamReader stream = new(csproj_path))
                docProj = XDocument.Load(stream);
            // Ensure build of xml documentation file.
            {
                // Only the first PropertyGroup without a Condition is used. If there is none, no
                // documentation settings are added.
                var groupEl = docProj.Root.Elements("PropertyGroup").Where(e => e.Attribute("Condition") == null).FirstOrDefault();
                if (groupEl != null)
                {
                    // These two elements are added on every run, but they are only written to disk
                    // when toSaveNoWarn or toSaveWwwrootFolder is true.
                    groupEl.Add(new XElement("GenerateDocumentationFile", "True"));
                    groupEl.Add(new XElement("DocumentationFile", $"{host_name}.xml"));
                }
            }
            // True only when no PropertyGroup has the exact Debug|AnyCPU condition. A group with
            // that condition but without NoWarn still counts as present.
            bool toSaveNoWarn = docProj.Root.Elements("PropertyGroup").Where(e => e.Attribute("Condition") != null).Any(e => e.Attribute("Condition").Value == "'$(Configuration)|$(Platform)'=='Debug|AnyCPU'") == false;
            if (toSaveNoWarn)
            {
                var debugGroupEl = new XElement("PropertyGroup");
                debugGroupEl.Add(new XAttribute("Condition", "'$(Configuration)|$(Platform)'=='Debug|AnyCPU'"));
                // Warning 1591 is the missing-XML-comment warning, which appears once
                // GenerateDocumentationFile is on.
                debugGroupEl.Add(new XElement("NoWarn", "1701;1702;1591"));
                docProj.Root.Add(debugGroupEl);
            }
            var folder_wwwroot = Path.Combine(host_path, "wwwroot");
            folder_wwwroot.CreateIfNotExists();
            // Ensure "wwwroot" folder is detected as web server root folder by Visual Studio, when not being published. It's because Visual Studio enumerantes only some folders inside project.
            bool toSaveWwwrootFolder = docProj.Root.Descendants().Where(e => e.Name == "Folder").Where(e => e.Attribute("Include").Value == "wwwroot\\").Any() == false;
            if (toSaveWwwrootFolder)
            {
                var itemGroupEl = new XElement("ItemGroup");
                var folderEl = new XElement("Folder");
                folderEl.Add(new XAttribute("Include", "wwwroot\\"));
                itemGroupEl.Add(folderEl);
                docProj.Root.Add(itemGroupEl);
            }
            // Copy xml documentation file to output directory.
            {
                // Added on every call, like the documentation elements above, so whether it
                // reaches disk depends on toSaveNoWarn or toSaveWwwrootFolder.
                var itemGroupEl = new XElement("ItemGroup");
                var noneEl = new XElement("None");
                noneEl.Add(new XAttribute("Update", $"{host_name}.xml"));
                noneEl.Add(new XElement("CopyToOutputDirectory", "PreserveNewest"));
                itemGroupEl.Add(noneEl);
                docProj.Root.Add(itemGroupEl);
            }
            // Save changes to project file if any.
            if (toSaveNoWarn || toSaveWwwrootFolder)
            {
                // FileMode.Create truncates the file, so the whole document is rewritten,
                // including the elements added on every call.
                using var fileStream = new FileStream(csproj_path, FileMode.Create);
                docProj.Save(fileStream);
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
                var mapPath = Path.Combine(folder_swagger, "custom.css.map");
                var mapContent = Resources.custom_css;
                File.WriteAllText(mapPath, mapContent);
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
                var iisExpress = jsonLaunchSettings.profiles["IIS Express"];
                // The interpolation turns a missing or null launchUrl into "", so only profiles
                // with a non-empty launchUrl are cleared and marked for saving.
                if (iisExpress != null && $"{iisExpress.launchUrl}" != "")
                {
                    iisExpress.launchUrl = "";
                    toSave = true;
                }
                // launchUrl for http
                var http = jsonLaunchSettings.profiles["http"];
                if (http != null && $"{http.launchUrl}" != "")
                {
                    http.launchUrl = "";
                    toSave = true;
                }
                // launchUrl for https
                var https = jsonLaunchSettings.profiles["https"];
                if (https != null && $"{https.launchUrl}" != "")
                {
                    https.launchUrl = "";
                    toSave = true;
                }
                // launchUrl for docker
                var docker = jsonLaunchSettings.profiles["Docker"];
                if (docker != null && $"{docker.launchUrl}" != "{Scheme}://{ServiceHost}:{ServicePort}/api/index.html")
                {
                    docker.launchUrl = "{Scheme}://{ServiceHost}:{ServicePort}/api/index.html";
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
        }
    }
}
