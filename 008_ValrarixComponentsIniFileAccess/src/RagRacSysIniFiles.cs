/*
 * Finds the ini file of each product, starting from a root file whose path comes from the caller
 * or from appsettings.json. The root file is registered under the product it evaluates to. Each
 * other product named in its LinkedRacSysIni section is loaded from that path, relative to the
 * root's directory, and must evaluate to that same product. Any failure while building throws
 * RagIniFileException, so a constructed instance holds a consistent map. In no-ini mode the map
 * stays empty and every lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valrarix.Components.GlobalTypes;
using Valrarix.Components.IniFileAccess.Interfaces;
using Microsoft.Extensions.Configuration;

namespace Valrarix.Components.IniFileAccess
{
    public class RagRacSysIniFiles : IRagRacSysIniFiles
    {
        private const string LinkedRacSysIniName = "LinkedRacSysIni";
        private const string ApplicationVersionName = "ApplicationVersion";
        private const string DatabaseSectionName = "Database";
        private const string ServerAppDbName = "ServerAppDb";
        private bool _noIniFile;

        /// <summary>
        /// This array is indexed by the enum's integer value, so each RagProduct must equal its
        /// position here.
        /// </summary>
        private static readonly string[] RagProductNames = { "WinMacs", "InsoMacs", "ScanMacs" }; //These should follow the RagProduct Enum ordering

        private Dictionary<RagProduct, IRagIniFile> _iniFiles;
        private string _rootIniFilePath;

        /// <summary>
        /// Validation must come before PopulateIniFiles, which reads _noIniFile and
        /// _rootIniFilePath. With NoIniFile set, an empty path is accepted and the map stays empty.
        /// </summary>
        private void Init(string rootIniFilePath,bool NoIniFile)
        {
            if (!NoIniFile && string.IsNullOrWhiteSpace(rootIniFilePath))
            {
                throw new RagIniFileException("RootIniPath is null or empty");
            }

            _noIniFile = NoIniFile;
            _rootIniFilePath = rootIniFilePath;

            if (!_noIniFile && !File.Exists(_rootIniFilePath))
            {
                throw new RagIniFileException($"Configuration Error: App.Config: Racsys.Path: File not found: {_rootIniFilePath}");
            }
            _iniFiles = new Dictionary<RagProduct, IRagIniFile>();

            PopulateIniFiles();
        }

        /// <summary>
        /// Returns the first product in enum order whose ApplicationVersion entry is non-blank and
        /// which has no LinkedRacSysIni entry. For example, a file with a WinMacs version entry
        /// that also lists WinMacs under LinkedRacSysIni skips WinMacs and goes on to InsoMacs.
        /// </summary>
        private static RagProduct? EvalProductFromIni(IRagIniFile iniFile)
        {
            var found = false;
            RagProduct? ret = null;
            // KeyExists requires a non-empty value, so an empty ServerAppDb also disqualifies the
            // file.
            if (!iniFile.KeyExists(ServerAppDbName, DatabaseSectionName))
            {
                return null; //Not a registered product file
            }

            foreach (RagProduct product in Enum.GetValues(typeof(RagProduct)))
            {
                var prodName = RagProductNames[(int)product];

                if (iniFile.KeyExists(prodName, ApplicationVersionName) && !iniFile.KeyExists(prodName, LinkedRacSysIniName) && !string.IsNullOrWhiteSpace(iniFile.Read(prodName, ApplicationVersionName)))
                {
                    ret = product;
                    found = true;
                    break;
                }
            }

            // When no product qualifies, the file falls back to ScanMacs unless it lists ScanMacs
            // under LinkedRacSysIni; in that case null is returned.
            if (!found && !iniFile.KeyExists(RagProductNames[(int)RagProduct.ScanMacs], LinkedRacSysIniName))
            {
                ret = RagProduct.ScanMacs;
            }

            return ret;
        }

        private void PopulateIniFiles()
        {
            if (_rootIniFilePath != null && (_iniFiles != null && !_noIniFile))
            {
                var rootIni = new RagIniFile(_rootIniFilePath);
                var product = EvalProductFromIni(rootIni);
                if (product != null)
                {
                    _iniFiles.Add((RagProduct)product, rootIni);
                }
                else
                {
                    throw new RagIniFileException("Configuration Error: App.Config: Racsys.Path: Could not evaluate Product from Inifile");
                }

                // Linked file names are resolved against the root file's directory, and an
                // absolute name is used as is.
                var directoryName = Path.GetDirectoryName(Path.GetFullPath(_rootIniFilePath)) ?? "";
                foreach (RagProduct product1 in Enum.GetValues(typeof(RagProduct)))
                {
                    // This skips the root's own product, which was added above.
                    if (!_iniFiles.ContainsKey(product1))
                    {
                        var prodName = RagProductNames[(int)product1];

                        // Products without a link entry get no file, and the getters return null
                        // for them.
                        if (rootIni.KeyExists(prodName, LinkedRacSysIniName))
                        {
                            var filename = rootIni.Read(prodName, LinkedRacSysIniName);

                            var fullFilename = Path.GetFullPath(filename, directoryName);
                            if (File.Exists(fullFilename))
                            {
                                var currentIni = new RagIniFile(fullFilename);
                                var currentProduct = EvalProductFromIni(currentIni);
                                // A linked file must itself evaluate to the product it was linked
                                // for, or building fails.
                                if (product1 == currentProduct)
                                {
                                    _iniFiles.Add(product1, currentIni);
                                }
                                else
                                {
                                    throw new RagIniFileException("Configuration Error: Linked ini for " + prodName + " :product mismatch error: Expected: currentProductName, but found: " + (currentProduct));
                                }
                            }
                            else
                            {
                                throw new RagIniFileException("Configuration Error: Linked ini for " + prodName + " error: File not found: " + filename);
                            }

                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns null for a product with no loaded file instead of throwing.
        /// </summary>
        public IRagIniFile GetRacSysIniFile(RagProduct product)
        {
            IRagIniFile ret = null;
            _iniFiles?.TryGetValue(product, out ret);
            return ret;
        }

        public IRagIniFile GetRacSysIniFile(string product)
        {
            IRagIniFile ret = null;
            // Any name not containing ScanMacs or InsoMacs looks up WinMacs.
            _iniFiles?.TryGetValue(ProductHelper.ContextNameToProduct(product), out ret);
            return ret;
        }


        public RagRacSysIniFiles(string rootIniFilePath)
        {
            Init(rootIniFilePath, false);
         }

        public RagRacSysIniFiles(bool UseNoIniFile = false)
        {
            string rootIniFilePath = string.Empty;

            if (!UseNoIniFile)
            {
                // The JSON file is not optional, so its absence fails here. The path is read from
                // the key Racsys.Path in the RacSys section.
                var config = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();

                rootIniFilePath = config.GetSection("RacSys")["Racsys.Path"];

                if (String.IsNullOrWhiteSpace(rootIniFilePath))
                {
                    throw new RagIniFileException("Configuration Error: App.Config: No Entry for Racsys.Path");
                }
            }

            Init(rootIniFilePath,UseNoIniFile);
        }
    }
}
