/*
 * Builds folder paths under a project folder by joining the project path with fixed folder names,
 * giving resource and generated roots for images and fonts and mapping a folder under resources to
 * its place under generated; the methods keep no state.
 */
using System;
using System.Text.RegularExpressions;

namespace VbCommon.Discovery
{
    /// <summary>
    /// Generated folders mirror the resources tree: each root sits under "generated" with the same
    /// subfolder name it has under "resources".
    /// </summary>
    public class DirectoryDiscovery
    {
        const string GeneratedDirectoryName = "generated";
        const string ResourceDirectoryName = "resources";
        /// <summary>
        /// Image and font folder names are shared by the resource and generated roots, so renaming
        /// one moves both sides.
        /// </summary>
        const string RootImageDirectoryName = "images";
        const string RootFontsDirectoryName = "fonts";
        
        public string GetResourceImageRootDirectory(string projectPath)
        {
           return System.IO.Path.Combine(projectPath, ResourceDirectoryName, RootImageDirectoryName);
        }
        public string GetGeneratedImageRootDirectory(string projectPath)
        {
            return System.IO.Path.Combine(projectPath, GeneratedDirectoryName, RootImageDirectoryName);
        }
        public string GetResourceFontRootDirectory(string projectPath)
        {
            return System.IO.Path.Combine(projectPath, ResourceDirectoryName, RootFontsDirectoryName);
        }
        public string GetGeneratedFontRootDirectory(string projectPath)
        {
            return System.IO.Path.Combine(projectPath, GeneratedDirectoryName, RootFontsDirectoryName);
        }
        /// <summary>
        /// Example: project "C:\p" and input "c:\P\resources\images\icons" gives remainder
        /// "images\icons", so the result is "C:\p\generated\images\icons".
        /// </summary>
        public string GetGeneratedOutputDirectory(string projectPath, string inputDirectory)
        {
            string resourceDirectory = System.IO.Path.Combine(projectPath, ResourceDirectoryName);
            // Paths match regardless of letter case, as they do on Windows.
            var remainder= Regex.Replace(inputDirectory, Regex.Escape(resourceDirectory), "", RegexOptions.IgnoreCase).Trim(new char[] { '\\', '/' });
            
            // Trimming the separators keeps the remainder from starting with one, which would make
            // Path.Combine drop the earlier parts.
            return System.IO.Path.Combine(projectPath, GeneratedDirectoryName, remainder);
        }


    }
}
