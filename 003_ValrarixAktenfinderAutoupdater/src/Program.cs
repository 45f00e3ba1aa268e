/*
 * Runs a console update: waits until Outlook is closed in this session, finds the install folder,
 * replaces its contents through InstallationService, then starts Outlook again. On every failure
 * it prints a message and waits for a key. A missing folder or a failed extraction returns exit
 * code 1, but exceptions caught here still return 0.
 */
using Valrarix.Aktenfinder.Autoupdater.Util;

using System;
using System.Threading;

namespace Valrarix.Aktenfinder.Autoupdater
{
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("Starte Autoupdater...");

            Thread.Sleep(1000);

            try
            {
                // Only processes in the current session count. The loop repeats after each key
                // press until none is found.
                while (InstallationService.IsProcessRunningSameSession("Outlook"))
                {
                    Console.WriteLine("FEHLER | Outlook muss während des Updates geschlossen sein. Schließen Sie Outlook und drücken Sie eine beliebige Taste, um es erneut zu versuchen...");
                    Console.ReadKey();
                }

                Console.WriteLine("Ermittle Installationsverzeichnis...");
                var installDir = InstallationService.GetInstallDir();
                // GetInstallDir builds its path without checking it, so the folder's existence is
                // tested here.
                if (!System.IO.Directory.Exists(installDir))
                {
                    Console.WriteLine("FEHLER | Installationsverzeichnis konnte nicht ermittelt werden.");
                    Console.ReadKey();
                    return 1;
                }

                if (!InstallationService.ExtractFiles(installDir))
                {
                    Console.ReadKey();
                    return 1;
                }

                Console.WriteLine("WM Smartmail wurde erfolgreich aktualisiert.");
                Console.WriteLine("Öffne Outlook...");

                InstallationService.OpenOutlook();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"FEHLER | {ex.Message}");
                Console.ReadKey();
            }
            return 0;
        }
    }
}
