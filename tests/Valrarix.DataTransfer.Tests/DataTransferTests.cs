/*
 * Tests how transfer models survive JSON between client and server, and the helper methods on
 * those models. The server side serializes with the settings the Newtonsoft MVC provider creates,
 * the client side with JsonConvert defaults, and ClientToServer moves a value from the client form
 * into the server form. Further tests cover splitting dossiers by product, import tooltips,
 * selected register nodes and generated import ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.AspNetCore.Mvc.NewtonsoftJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valrarix.DataTransfer.Enums;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Xunit;

namespace Valrarix.DataTransfer.Tests
{
    public class DataTransferTests
    {
        // The client writes and reads with JsonConvert's defaults, the back end with AddNewtonsoftJson's settings.
        private static readonly JsonSerializerSettings ServerSettings = JsonSerializerSettingsProvider.CreateSerializerSettings();

        /// <summary>
        /// Serializes with the defaults, as the client does, and deserializes with ServerSettings,
        /// so the result is what the back end would receive.
        /// </summary>
        private static T ClientToServer<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value), ServerSettings);

        [Fact]
        public void DossierTypeCrossesTheWireAsItsMasterArtNumber()
        {
            var dossiers = new List<Dossier>
            {
                new Dossier { Type = DossierType.WinMACSLawDossier },
                new Dossier { Type = DossierType.WinMACSNotaryDossier },
                new Dossier { Type = DossierType.InsoMACSDossier }
            };

            // The server writes each Type as a number under the camel-cased key type, and the
            // three dossiers give 0, 1 and 2. The client reads these as Hauptakte, KarteiMitHA and
            // Insolvenzakte with matching MasterArt values, and the server reads the client's JSON
            // back as Lawyer, Notary and Insolvency, so one number carries different names on each
            // side.
            var json = JsonConvert.SerializeObject(dossiers, ServerSettings);
            var onClient = JsonConvert.DeserializeObject<List<Dossier>>(json);
            var backOnServer = ClientToServer(onClient);

            Assert.Equal(new[] { 0, 1, 2 }, JArray.Parse(json).Select(x => (int)x["type"]));
            Assert.Equal(new[] { DossierType.Hauptakte, DossierType.KarteiMitHA, DossierType.Insolvenzakte }, onClient.Select(x => x.Type));
            Assert.Equal(new[] { 0, 1, 2 }, onClient.Select(x => x.MasterArt));
            Assert.Equal(new[] { DossierType.Lawyer, DossierType.Notary, DossierType.Insolvency }, backOnServer.Select(x => x.Type));
        }

        [Fact]
        public void AssignDtoSplitsItsDossiersIntoWinMacsAndInsoMacs()
        {
            var lawyer = new Dossier { Type = DossierType.Lawyer };
            var notary = new Dossier { Type = DossierType.Notary };
            var insolvency = new Dossier { Type = DossierType.Insolvency };
            // The list order is insolvency, lawyer, notary; the WinMacs result must keep lawyer
            // before notary and leave only insolvency for InsoMacs.
            var assignDto = new AssignDto { Dossiers = new List<Dossier> { insolvency, lawyer, notary } };

            Assert.Equal(new[] { lawyer, notary }, assignDto.GetWinMacsDossiers());
            Assert.Equal(new[] { insolvency }, assignDto.GetInsoMacsDossiers());
        }

        [Theory]
        [InlineData(new[] { "AB-12/24" }, "Importiert in die Akte AB-12/24")]
        [InlineData(new[] { "AB-12/24", "CD-3/25" }, "Importiert in die Akten AB-12/24, CD-3/25")]
        public void ImportHistoryTooltipNamesTheDossiers(string[] dossiers, string expected)
        {
            var importHistory = new ImportHistory { HasBeenImportedBefore = true, ImportedToDossiers = dossiers.ToList() };

            Assert.Equal(expected, importHistory.GetTooltip());
        }

        [Fact]
        public void SelectedRegisterNodesReachTheServerOnceEachAtAnyDepth()
        {
            var child = new RegisterNode { Id = Guid.NewGuid(), Description = "Schriftverkehr", IsSelected = true };
            var root = new RegisterNode { Id = Guid.NewGuid(), Description = "Korrespondenz", ChildNodes = new List<RegisterNode> { child } };
            var dossier = new Dossier { RegisterNodes = new ObservableCollection<RegisterNode> { root } };

            // Only the child is selected, not the root. After the round trip,
            // GetSelectedRegisterNodes must yield the child exactly once, and the root must still
            // hold one node under Children, although the client filled ChildNodes.
            var onServer = ClientToServer(new AssignDto { Dossiers = new List<Dossier> { dossier } }).Dossiers.Single();

            Assert.Equal(new[] { child.Id }, onServer.GetSelectedRegisterNodes().Select(x => x.Id));
            Assert.Single(onServer.RegisterNodes.Single().Children);
        }

        [Fact]
        public void ScanMacsImportIdsAreNewForEveryDocumentAndDossier()
        {
            var assignDto = new AssignDto
            {
                Email = new EmailDto { Attachments = new List<EmailAttachmentDto> { new EmailAttachmentDto(), new EmailAttachmentDto() } },
                Dossiers = new List<Dossier> { new Dossier(), new Dossier() }
            };

            // Afterwards the email and its two attachments must have three distinct non-empty
            // DocumentIds, every attachment must share the email's GroupId, and each dossier must
            // get its own non-empty GroupId equal to its HistoriePlusId.
            assignDto.CreateScanMacsImportIds();

            var documentIds = assignDto.Email.Attachments.Select(x => x.DocumentId).Append(assignDto.Email.DocumentId).ToList();
            Assert.Equal(3, documentIds.Where(x => x != Guid.Empty).Distinct().Count());
            Assert.All(assignDto.Email.Attachments, x => Assert.Equal(assignDto.Email.GroupId, x.GroupId));
            Assert.Equal(2, assignDto.Dossiers.Select(x => x.GroupId).Where(x => x != Guid.Empty).Distinct().Count());
            Assert.All(assignDto.Dossiers, x => Assert.Equal(x.GroupId, x.HistoriePlusId));
        }
    }
}
