using Valrarix.Components.GlobalTypes.Exceptions;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Valrarix.Components.TIFFEncoder
{
    /// <summary>
    /// Klasse enthält Methoden zum Konvertieren von PDF-Dateien in eine Folge von TIFF-Dateien und zum Entfernen von Passwortsicherungen.
    /// </summary>
    /// <remarks>
    /// Nutzt GhostScript
    /// http://ghostscript.com/
    /// </remarks>
    public class RagGhostScriptWrapper
    {
        /// <summary>
        /// Der vollständige Pfad des GhostScript Executables (wird benutzt, um den Worker-Dir des Prozesses zu definieren)
        /// </summary>
        private readonly string _ghostscriptExePath;

        /// <summary>
        /// Die relativen Pfadangaben des GhostScript Programmes beziehen sich auf das Arbeitsverzeichnis des Prozesses
        /// </summary>
        private readonly string _workDir;

        /// <summary>
        /// Maximale Zeit zum Konvertieren (Timeout) - 10 Minuten in Millisekunden
        /// </summary>
        private const int GsTimeoutMsec = 600000;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="ghostscriptExePath">Der vollständige Pfad des GhostScript Executables</param>
        public RagGhostScriptWrapper(string ghostscriptExePath)
        {
            _ghostscriptExePath = ghostscriptExePath;
            // Ghostscript resolves its relative paths against the working directory, so every
            // process started here runs in the executable's own folder.
            _workDir = Path.GetDirectoryName(_ghostscriptExePath);
        }

        #region ConvertPdf

        /// <summary>
        /// Diese Methode konvertiert die angegebene PDF-Datei. Falls beim Konvertieren ein Fehler auftritt wird eine Exception geworfen.
        /// </summary>
        /// <remarks>
        /// Die Parameter von Ghostscript sind in der Datei -> lib/gs_init.ps beschrieben.
        /// Maximale Zeit zur Konvertierung beträgt [GsTimeoutMsec] Millisekunden.
        /// </remarks>
        /// <param name="filePath">Vollständiger Pfad der zu konvertierenden Datei.</param>
        /// <param name="displayName">Original-Dateiname</param>
        /// <param name="outputDir">Arbeitsverzeichnis für das Konvertieren.</param>
        /// <param name="filePassword">Passwort für die zu konvertierende Datei.</param>
        /// <param name="ghostScriptArgs">
        /// (Optional) Zusätzliche Parameter für die Konvertierung. Hier kann bei Bedarf das Gerät, sowie die Komprimierung und die Auflösung angegeben werden. 
        /// Default Wert: -sDEVICE=tiff24nc -r300.
        /// Alle unterstützten Geräte können durch analysieren der GS_INIT.ps Datei herausgefunden werden (Suche nach: TIFF Family).
        /// </param>
        public void ConvertPdfToTiff(string filePath, string displayName, string outputDir, string filePassword = null, string ghostScriptArgs = null)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            string args;

            if (!string.IsNullOrEmpty(filePassword))
            {
                // %d is Ghostscript's page counter, so page 1 of report.pdf becomes
                // report_TIF1.tif, and so on. Use one rendering thread per processor.
                args = string.Format("-sCompression=lzw -dNumRenderingThreads={0} -dBufferSpace=250000000 -dNOGC -sOutputFile=\"{1}/{2}_TIF%d.tif\" -dNOPAUSE -dBATCH -sPDFPassword={3} \"{4}\"",
                    Environment.ProcessorCount, outputDir, fileName, QuoteArgument(filePassword), filePath);
            }
            else
            {
                args = string.Format("-sCompression=lzw -dNumRenderingThreads={0} -dBufferSpace=250000000 -dNOGC -sOutputFile=\"{1}/{2}_TIF%d.tif\" -dNOPAUSE -dBATCH \"{3}\"",
                    Environment.ProcessorCount, outputDir, fileName, filePath);
            }

            // Gerät und Auflösung setzen ('-sDEVICE %s -r %d'). Wenn übergeben dann deren Werte nutzen
            if (string.IsNullOrEmpty(ghostScriptArgs))
            {
                // Device and resolution go in front of the other switches; a caller who sets
                // ghostScriptArgs must name a TIFF device, or no TIFF files are written.
                ghostScriptArgs = "-sDEVICE=tiff24nc -r300";
            }

            // zusammensetzen
            args = ghostScriptArgs + " " + args;

            var startInfo = new ProcessStartInfo
            {
                FileName = _ghostscriptExePath,
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = _workDir
            };
            // Prozess starten und auf Exit warten
            using (var process = new Process { StartInfo = startInfo })
            {
                // Stderr is read in the background while Ghostscript runs, so a full pipe
                // buffer cannot block the process.
                process.Start();
                var errorOutput = process.StandardError.ReadToEndAsync();
                // Warten bis der Prozess beendet ist aber max für 10 Minuten
                if (!process.WaitForExit(GsTimeoutMsec))
                {
                    // The timeout leaves the Ghostscript process running, and any pages it already
                    // wrote stay in outputDir.
                    throw new Exception("Bei der Konvertierung der Datei '" + displayName + "' ist ein Fehler aufgetreten: Timeout.");
                }
                // Fehler behandeln
                HandleGhostScriptErrors(process, displayName, errorOutput.Result);
            }
        }

        #endregion

        #region UnprotectPdf

        /// <summary>
        /// Diese Methode entfernt die Passwortsicherung der angegebenen PDF
        /// </summary>
        /// <param name="filePath">Vollständiger Pfad der zu bearbeitenden PDF</param>
        /// <param name="displayName">Original-Dateiname</param>
        /// <param name="filePassword">Passwort des zu bearbeitdenen PDF</param>
        public void UnprotectPdf(string filePath, string displayName, string filePassword)
        {
            // Den Namen der gegebenen PDF ohne Erweiterung
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // Writes to a sibling file first, so the protected original stays untouched until
            // Ghostscript has succeeded.
            var newPdfname = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(fileName) + "_temp.pdf");
            // Argumente für GS zusammensetzen
            var args = "-dNOPAUSE -dBATCH -q -sDEVICE=pdfwrite -sPDFPassword=" + QuoteArgument(filePassword) + " -sOutputFile=\"" + newPdfname + "\" -f \"" + filePath + "\"";
            // StartInfo definieren
            var startInfo = new ProcessStartInfo
            {
                FileName = _ghostscriptExePath,
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = _workDir
            };
            // Prozess starten und auf Exit warten
            using (var process = new Process { StartInfo = startInfo })
            {
                // The original is replaced only after HandleGhostScriptErrors passes; if that
                // method throws, the protected file stays as it was.
                process.Start();
                var errorOutput = process.StandardError.ReadToEndAsync();
                // Warten bis der Prozess beendet ist aber max für 10 Minuten
                if (!process.WaitForExit(GsTimeoutMsec))
                {
                    // On timeout the temporary PDF may be left half-written next to the original.
                    throw new Exception("Fehler beim Entfernen des Passwortschutzes der Datei '" + displayName + "': Timeout.");
                }
                // Fehler behandeln
                HandleGhostScriptErrors(process, displayName, errorOutput.Result);

                // Original PDF mit Passwortschutz löschen
                File.Delete(filePath);
                // Neue PDF umnennen, dabei erbt sie den Namen der Originaldatei
                File.Move(newPdfname, filePath);
            }
        }

        #endregion

        #region GhostScriptErrors

        /// <summary>
        /// Diese Methode behandelt Meldungen von Ghostscript und wirft ggfs. Exceptions
        /// </summary>
        /// <param name="process">Der Prozess der den Ghostscript-Prozess gestartet hat</param>
        /// <param name="displayName">Die Orginal-Dateiname für die Meldung</param>
        /// <param name="message">Die Meldung von Ghostscript auf stderr</param>
        private static void HandleGhostScriptErrors(Process process, string displayName, string message)
        {
            // A wrong password is checked before the exit code, so it is reported as an encryption
            // error even if Ghostscript exits with 0.
            if (message.Contains("Password did not work."))
            {
                throw new EncryptedFileException("Die Datei '" + displayName + "' konnte nicht konvertiert werden, da das angegebene Passwort falsch ist.");
            }
            if (process.ExitCode != 0)
            {
                // A missing password only counts when the run failed; any other failure carries
                // the full stderr text in the message.
                if (message.Contains("This file requires a password for access."))
                {
                    throw new EncryptedFileException("Die Datei '" + displayName + "' konnte nicht konvertiert werden, da sie passwort-geschützt ist.");
                }
                throw new Exception("Bei der Konvertierung der Datei '" + displayName + "' ist ein Fehler aufgetreten: " + message);
            }
        }

        #endregion

        /// <summary>
        /// Setzt einen Wert als einzelnes, maskiertes Kommandozeilenargument in Anführungszeichen.
        /// </summary>
        /// <param name="value">Der zu maskierende Wert</param>
        /// <returns>Der maskierte Wert</returns>
        private static string QuoteArgument(string value)
        {
            // Doubles any backslashes that come before a quote and then escapes the quote, so the
            // Windows argument parser reads the password as one literal value.
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they cannot escape the closing quote added
            // below; e.g. a\ becomes "a\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
