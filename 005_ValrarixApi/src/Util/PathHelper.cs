/*
 * Resolves the folders the API works in. On first use of the type, a static constructor reads the
 * file, binary, RacSys and log folders from appsettings.json and creates the file and single page
 * TIFF folders. The per-product document folders and the OLE folder are read from RacSys.ini on
 * first request and then kept in static fields. Setters can preset them so that the ini lookup is
 * skipped.
 */
using System;
using System.IO;
using System.Reflection;
using Valrarix.Api.Types;
using Valrarix.Components.DataAccess.Interfaces;
using Valrarix.Components.DependencyInjection;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.IniFileAccess;
using Microsoft.Extensions.Configuration;

namespace Valrarix.Api.Util
{
    /// <summary>
    /// This class helps retrieve specific paths.
    /// </summary>
    public static class PathHelper
    {
        private static readonly IConfiguration Config;
        /// <summary>
        /// Keys use the colon-separated section syntax of Microsoft.Extensions.Configuration, so
        /// "Directories:Files" reads the Files value inside the Directories section.
        /// </summary>
        private const string FileDirPath = "Directories:Files";
        private const string BinDirPathAddin = "Addin:BinaryDir";
        private const string BinDirPathAutoupdater = "Autoupdater:BinaryDir";
        private const string RacSysDirPath = "RacSys:Racsys.Path";
        private const string LogDirPath = "Directories:Logs";
        #region Document directories determined through config files

        /// <summary>
        /// Empty until GetDocumentDir loads them from RacSys.ini or the DocDir setter assigns them;
        /// a whitespace value counts as not set.
        /// </summary>
        private static string _docDirWinMacs;
        private static string _docDirInsoMacs;

        #endregion

        #region Configured directories

        internal static string OleDir { get; set; }

        /// <summary>
        /// Write-only: one value serves both WinMacs and InsoMacs, so a preset here keeps
        /// GetDocumentDir from reading RacSys.ini for either product.
        /// </summary>
        internal static string DocDir
        {
            set {
                _docDirWinMacs = value;
                _docDirInsoMacs = value;
            }
        }
        
        internal static string FileDir { get; set; }

        private static readonly string BinDirAddin;
        private static readonly string BinDirAutoupdater;
        private static readonly string RacSysDir;
        private static readonly string LogDir;      

        #endregion

        /// <summary>
        /// If appsettings.json is missing or the Files key is absent, the exception escapes as a
        /// TypeInitializationException, and every later use of PathHelper fails the same way.
        /// </summary>
        static PathHelper()
        {
            Config = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            FileDir = Config[FileDirPath];
            BinDirAddin = Config[BinDirPathAddin];
            BinDirAutoupdater = Config[BinDirPathAutoupdater];
            RacSysDir = Config[RacSysDirPath];
            LogDir = Config[LogDirPath];
            CreateDirectories();
        }

        /// <summary>
        /// Returns path to documents dir for the specified product. If the path is not yet configured, this function will try to get the path from RacSys.ini. If it won't be found an exception is raised.
        /// </summary>
        /// <param name="product">Winmacs product or insomacs product</param>
        /// <returns>Path as string</returns>
        public static string GetDocumentDir(RagProduct product)
        {

            switch (product)
            {
                case RagProduct.WinMacs:
                    if (string.IsNullOrWhiteSpace(_docDirWinMacs))
                        SetDocumentDir(product);

                    return _docDirWinMacs;

                case RagProduct.InsoMacs:
                    if (string.IsNullOrWhiteSpace(_docDirInsoMacs))
                        SetDocumentDir(product);

                    return _docDirInsoMacs;

                default:
                    throw new InvalidOperationException($"{product} is not supported.");
            }

        }

        /// <summary>
        /// Sets the path to documents dir for the specified product based on the RacSys.ini entries. An exception is raised if the path is not found.
        /// </summary>
        /// <param name="product">Winmacs product or insomacs product</param>
        private static void SetDocumentDir(RagProduct product)
        {
            try
            {
                RagRacSysIniFiles ragIniFiles = new(false);
                // A missing ini file yields null through the null-conditional call.
                // Directory.Exists returns false both for null and for an absent folder, so both
                // cases end in DirectoryNotFoundException.
                string docDir = ragIniFiles.GetRacSysIniFile(product)?.Read("Documents", "VariousPaths");
                if (Directory.Exists(docDir))
                {
                    switch (product)
                    {
                        case RagProduct.WinMacs:
                            _docDirWinMacs = docDir;
                            break;
                        case RagProduct.InsoMacs:
                            _docDirInsoMacs = docDir;
                            break;
                    }
                }
                else
                {
                    throw new DirectoryNotFoundException();
                }
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown unchanged, so the caller of GetDocumentDir
                // still sees the original exception.
                DI.Resolve<NLog.ILogger>().Error(e, "Error setting document dir.");
                throw;
            }
        }

        private static string GetRacSysDir()
        {
            #region Local Functions

            void ThrowNotConfigured()
            {
                throw new InvalidOperationException("Path to RacSys is not configured");
            }

            #endregion

            if (string.IsNullOrWhiteSpace(RacSysDir))
                ThrowNotConfigured();

            // The configured value is treated as a path whose parent folder is wanted: "C:\Rac\x"
            // yields "C:\Rac", while a root such as "C:\" yields null and is reported as not
            // configured.
            string racSysDirectory = Path.GetDirectoryName(RacSysDir);
            if (string.IsNullOrWhiteSpace(racSysDirectory))
                ThrowNotConfigured();

            return racSysDirectory;
        }

        public static string GetOleDir()
        {
            if (!string.IsNullOrWhiteSpace(OleDir))
            {
                return OleDir;
            }

            //Search in RacSys.ini if OLE dir cannot be found in config
            RagRacSysIniFiles ragIniFiles = new(false);
            string docDir = ragIniFiles.GetRacSysIniFile(RagProduct.Common)?.Read("OLE", "VariousPaths");
            // Unlike the document folders, the OLE folder comes from the Common product's ini. The
            // result is stored in OleDir, so later calls skip the ini lookup.
            if (string.IsNullOrWhiteSpace(docDir) || !Directory.Exists(docDir))
                throw new DirectoryNotFoundException(docDir);

            OleDir = docDir;

            return OleDir;
        }

        public static string GetSinglePageTiffDir()
        {
            CheckParameters();
            // The subfolder name is joined to FileDir; if FileDir is relative, the result is
            // relative to the process working directory.
            return Path.Combine(FileDir, "SinglePageTiffs");
        }

        public static string GetMultiPageTiffDir()
        {
            CheckParameters();
            return Path.Combine(FileDir, "MultiPageTiffs");
        }

        public static string GetBinDirAddin()
        {
            return BinDirAddin;
        }

        public static string GetBinDirAutoupdater()
        {
            return BinDirAutoupdater;
        }

        private static void CreateDirectories()
        {
            CheckParameters();

            Directory.CreateDirectory(FileDir);
            Directory.CreateDirectory(GetSinglePageTiffDir());
        }

        public static string GhostScriptFullPath()
        {
            // In a test run, Ghostscript is looked up next to the Valrarix.Api assembly; if that
            // folder does not exist, the RacSys folder is used instead.
            if (UnitTestDetector.IsUnitTest())
            {
                // Because this starts empty, Directory.Exists fails below when the assembly folder
                // is missing, which sends control to the RacSys fallback.
                string assemblyPath = string.Empty;
                
                string testExecutedPath = Directory.GetParent(Assembly.Load("Valrarix.Api").Location).FullName;
                if (Directory.Exists(testExecutedPath))
                {
                    assemblyPath = testExecutedPath;
                }

                if (Directory.Exists(assemblyPath))
                {
                    return Path.Combine(assemblyPath, @"GhostScript\gswin32c.exe");
                }
            }

            // Here GetRacSysDir throws InvalidOperationException if the RacSys path is not
            // configured.
            return Path.Combine(GetRacSysDir(), "gswin32c.exe");
        }

        private static void CheckParameters()
        {
            if (Config == null)
                throw new ArgumentNullException(nameof(Config));

            if (FileDir == null)
                throw new ArgumentNullException(nameof(FileDir));

        }

        public static string GetLogDir()
        {
            // Returns the raw configured value, which is null if the Logs key is absent; unlike
            // FileDir, it is neither checked nor created.
            return LogDir;
            
        }
    }
}
