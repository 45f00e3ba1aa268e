using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using OBVATO.Common.XInvoice.Transformation;

namespace OBVATO.Common.XInvoice.Transformation.Implementation.Resources;

internal static class EmbeddedResourceWriter
{
    internal static string WriteResourcesToFilesystem()
    {
        // The folder is per user and shared by every process using this library.
        string mainFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBVATO", "XInvoice");
        CreateFolderWithEmbeddedResources(mainFolder);
        return mainFolder;
    }
    
    private static void CreateFolderWithEmbeddedResources(string mainFolder)
    {
        Directory.CreateDirectory(mainFolder);
        //I don't know how for each single resource a main name and sub directories are created, so we need to handle names like "OBVATO.Common.XInvoice.Transformation.Implementation.Resources.Core.XInvoice.V3.0.2.Visualization.cii-xr.xsl" manually....
        //list all names of related resources to ignore dots in these names when replacing '.' with '\'
        Assembly assembly = Assembly.GetExecutingAssembly();
        string[] arrResources = assembly.GetManifestResourceNames();
        foreach (string s in arrResources)
        {
            // Strips the namespace prefix so the rest of the manifest name describes the relative
            // folder path.
            string resourceName = s.Replace("OBVATO.Common.XInvoice.Transformation.Implementation.Resources.", "");
            // The last dot marks the extension; a resource name without any dot would make
            // LastIndexOf return -1 and Substring throw.
            int lastDotIndex = resourceName.LastIndexOf('.');
            string extension = resourceName.Substring(lastDotIndex);
            resourceName = resourceName.Substring(0, lastDotIndex);
            //replace special names with temporary structure
            for (int t = 0; t < mSpecialNames.Count; t++)
            {
                // Protects names whose own dots must not become folder separators;
                // "FileSaver-v2.0.5" becomes "[0]" until the split is done.
                resourceName = resourceName.Replace(mSpecialNames[t], $"[{t}]");
            }
            //replace regular '.' delimiters with DirectorySeparatorChar
            resourceName = resourceName.Replace('.', Path.DirectorySeparatorChar);
            //replace special names that previously required a replacement with previous values
            for (int t = 0; t < mSpecialNames.Count; t++)
            {
                // For example "Core.XInvoice.V3.0.2.Visualization.cii-xr" becomes
                // "Core\XInvoice\V3\0\2\Visualization" plus "cii-xr.xsl".
                resourceName = resourceName.Replace($"[{t}]", mSpecialNames[t]);
            }
            string resourcePath = Path.Combine(mainFolder, resourceName + extension);
            string? resourceParentFolder = Path.GetDirectoryName(resourcePath);
            if (resourceParentFolder != null && !Directory.Exists(resourceParentFolder))
            {
                Directory.CreateDirectory(resourceParentFolder);
            }
            // Existing files are never overwritten, so stale stylesheets on disk survive until
            // deleted by hand.
            if (!File.Exists(resourcePath))
            {
                using (Stream resourceStream = assembly.GetManifestResourceStream(s))
                {
                    using (FileStream output = new FileStream(resourcePath, FileMode.Create, FileAccess.Write))
                    {
                        // A missing resource stream still leaves an empty file behind.
                        resourceStream?.CopyTo(output);
                    }
                }
            }
        }
    }

    //list those names that contain dots, need to take care of when replacing '.' with '/' or '\'
    private static List<string> mSpecialNames = new List<string>
    {
        "FileSaver-v2.0.5"
    };
}
