/*
 * Holds fixed SQL text that gathers e-mail addresses linked to dossiers in three master tables:
 * Akten, NotarAkten and InsoAkte. It also finds the dossiers whose related rows changed within a
 * time window. Every e-mail query returns AutoRel, MasterArt, Email and LinkType, while every
 * change query returns AutoRel alone. Eighteen private lists are built once, when the class is
 * first used. Nine public getters each choose between an unfiltered list and a StatusKz = 0 list
 * by reading the boolean setting Caches:AddressCache:AllDossiers. Callers bind :Id for the
 * single-dossier lists, and :FromDate and :ToDate for the change lists.
 */
using System.Collections.Generic;
using Valrarix.Api.Helpers;

namespace Valrarix.Api.Aktenfinder.SearchDossierByMail;

/// <summary>
/// Each getter hands out the list field itself, so one List instance is shared by every caller for
/// the life of the process. The readonly modifier only fixes which list a field points to, not what
/// the list contains. An Add, Remove or Clear by any caller would therefore change the SQL seen by
/// every later caller, so callers should treat the lists as read-only. Each interpolation hole such
/// as {12} holds a C# integer literal. It becomes plain digits when the string is built, so the
/// database receives 12 as LinkType, not a bind parameter.
/// </summary>
public static class SearchDossierByMailSqlStatements
{
    /// <summary>
    /// Seventeen queries over every Akten row, whatever its status, each with MasterArt 0 and
    /// AutoRel taken from Akten. The first six read the Instanz_0 to Instanz_5 KoAnwaltSBEMail
    /// columns of the dossier row itself. A dossier with only Instanz_0 and Instanz_3 filled
    /// therefore yields two rows, with LinkType 1 and 4. The entries for LinkType 7 to 11 join
    /// their sub-tables on Aktenlink. The last six go through WinMACS.CrossPtr to
    /// RagShared.Adressen for AdressArt M, D and G. Email and Email2 of the same kind share
    /// LinkType 12, 13 or 14, so only the Email value tells those two rows apart.
    /// </summary>
    private static readonly List<string> LawyerQueriesAllDossiers =
        [

            $"Select AutoRel, 0 as MasterArt, Instanz_0_KoAnwaltSBEMail as Email, {1} as LinkType " +
            $"from Akten " +
            $"where Instanz_0_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_1_KoAnwaltSBEMail as Email, {2} as LinkType " +
            $"from Akten " +
            $"where Instanz_1_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_2_KoAnwaltSBEMail as Email, {3} as LinkType " +
            $"from Akten " +
            $"where Instanz_2_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_3_KoAnwaltSBEMail as Email, {4} as LinkType " +
            $"from Akten " +
            $"where Instanz_3_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_4_KoAnwaltSBEMail as Email, {5} as LinkType " +
            $"from Akten " +
            $"where Instanz_4_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_5_KoAnwaltSBEMail as Email, {6} as LinkType " +
            $"from Akten " +
            $"where Instanz_5_KoAnwaltSBEMail <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ud.Email as Email, {7} as LinkType " +
            $"from UnteraktenDrittbeteiligte ud " +
            $"inner join Akten a on ud.Aktenlink = a.Autorel " +
            $"where ud.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ud.AV_Email as Email, {8} as LinkType " +
            $"from UnteraktenDrittbeteiligte ud " +
            $"inner join Akten a on ud.Aktenlink = a.Autorel " +
            $"where ud.AV_Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ug.GegAn_Email as Email, {9} as LinkType " +
            $"from UnteraktenGegner ug " +
            $"inner join Akten a on ug.Aktenlink = a.Autorel " +
            $"where ug.GegAn_Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ug.Email as Email, {10} as LinkType " +
            $"from UnteraktenGegner ug " +
            $"inner join Akten a on ug.Aktenlink = a.Autorel " +
            $"where ug.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, um.Email as Email, {11} as LinkType " +
            $"from UnteraktenMandanten um " +
            $"inner join Akten a on um.Aktenlink = a.Autorel " +
            $"where um.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where ad.Email <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where ad.Email <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where ad.Email <> '' and cr.AdressArt = 'G'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where ad.Email2 <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where ad.Email2 <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where ad.Email2 <> '' and cr.AdressArt = 'G'"
        ];

    /// <summary>
    /// Eleven queries keyed on NotarAkten, with MasterArt 1 and LinkType 18 to 28, one value per
    /// query. UAktenNotaraktenbeteiligte and NotarImmoKV join on AktenLink, while
    /// NotarImmoKVBeteiligte joins on MasterALink, and the notary change lists use the same link
    /// columns. The four address queries go through WinMACS.NotarCrossPtr and keep only AdressArt B
    /// and D. Unlike in the lawyer lists, Email2 gets its own LinkType: a kind-B address with both
    /// columns filled yields rows with 25 and 27. The &lt;&gt; '' test also drops NULL e-mails,
    /// because a comparison with NULL is never true in SQL.
    /// </summary>
    private static readonly List<string> NotaryQueriesAllDossiers =
        [
            $"Select na.AutoRel, 1 as MasterArt, ua.Email as Email, {18} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ua.AV_Email as Email, {19} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where AV_Email <> ''",
                                                                              
            $"Select na.AutoRel, 1 as MasterArt, ni.GrundbuchamtEMail as Email, {20} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where ni.GrundbuchamtEMail <> ''",
                                                                              
            $"Select na.AutoRel, 1 as MasterArt, ni.FAGrundEMail as Email, {21} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where ni.FAGrundEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.KatasteramtEMail as Email, {22} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where ni.KatasteramtEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.GemeindeEMail as Email, {23} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where ni.GemeindeEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.Email as Email, {24} as LinkType " +
            $"from NotarImmoKVBeteiligte ni " +
            $"inner join NotarAkten na on ni.MasterALink = na.AutoRel " +
            $"where ni.Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {25} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where ad.Email <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {26} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where ad.Email <> '' and ncr.AdressArt = 'D'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {27} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where ad.Email2 <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {28} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where ad.Email2 <> '' and ncr.AdressArt = 'D'"
        ];

    /// <summary>
    /// Twenty-two queries keyed on InsoAkte, with MasterArt 2. LinkType runs from 29 to 50 and each
    /// value occurs exactly once, though not in ascending order: here 46, 47, 49 and 50 come before
    /// 48 and 45. Entry 35 reads EMail from the InsoAkte row itself. The others join a sub-table on
    /// InsoAkteLink, or go through InsoMACS.InsoCrossPtr with AdressArt M, D, G, F or X, where
    /// Email and Email2 get separate values. The values 15 to 17 appear in no list, so the lawyer,
    /// notary and insolvency ranges do not touch.
    /// </summary>
    private static readonly List<string> InsolvencyQueriesAllDossiers =
        [
            $"Select a.Autorel, 2 as MasterArt, au.EMail as Email, {29} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where au.EMail <> ''",

            $"Select a.Autorel, 2 as MasterArt, au.Vertreter_EMail as Email, {30} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where au.Vertreter_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.EMail as Email, {31} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where gu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.PE_EMail as Email, {32} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where gu.PE_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.EMail as Email, {33} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where du.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.Vertreter_EMail as Email, {34} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where du.Vertreter_EMail <> ''",

            $"Select Autorel, 2 as MasterArt, EMail as Email, {35} as LinkType " +
            $"from InsoAkte " +
            $"where EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, ku.EMail as Email, {36} as LinkType " +
            $"from KreditorenUnterakten ku " +
            $"inner join InsoAkte ia on ku.InsoAkteLink = ia.Autorel " +
            $"where ku.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.EMail as Email, {37} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where mgu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.Vertreter_EMail as Email, {38} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where mgu.Vertreter_EMail <> ''",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {39} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email<> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {40} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email<> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {41} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email<> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {42} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email2 <> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {43} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email2 <> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {44} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email2 <> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {46} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {47} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email2<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {49} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email <> '' and icr.AdressArt = 'X'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {50} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ad.Email2 <> '' and icr.AdressArt = 'X'",

            $"Select ia.Autorel, 2 as MasterArt, glbu.EMail as Email, {48} as LinkType " +
            $"from GlbausschussUnterakten glbu " +
            $"inner join InsoAkte ia on glbu.InsoAkteLink = ia.Autorel " +
            $"where glbu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, anf.EMail as Email, {45} as LinkType " +
            $"from AnfechtungsgegnerUnterakten anf " +
            $"inner join InsoAkte ia on anf.InsoAkteLink = ia.Autorel " +
            $"where anf.EMail <> ''"
        ];
    
    /// <summary>
    /// Uses the same seventeen sources and LinkType values as LawyerQueriesAllDossiers, each
    /// narrowed to one dossier through :Id. Every entry uses :Id, and the caller binds the same
    /// AutoRel to all of them. The entries for LinkType 7 to 11 read Aktenlink straight from the
    /// sub-table and alias it as AutoRel without joining Akten. Their rows therefore depend only on
    /// the sub-table holding that link. The Instanz and address entries still read Akten, so an :Id
    /// with no Akten row gives them no rows. StatusKz is not tested in this list.
    /// </summary>
    private static readonly List<string> LawyerQueriesSingleDossier =
        [
            $"Select AutoRel, 0 as MasterArt, Instanz_0_KoAnwaltSBEMail as Email, {1} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and Instanz_0_KoAnwaltSBEMail <> ''",
            
            $"Select AutoRel, 0 as MasterArt, Instanz_1_KoAnwaltSBEMail as Email, {2} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and Instanz_1_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_2_KoAnwaltSBEMail as Email, {3} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and Instanz_2_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_3_KoAnwaltSBEMail as Email, {4} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and Instanz_3_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_4_KoAnwaltSBEMail as Email, {5} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and Instanz_4_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_5_KoAnwaltSBEMail as Email, {6} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and Instanz_5_KoAnwaltSBEMail <> ''",

            $"Select Aktenlink as AutoRel, 0 as MasterArt, Email, {7} as LinkType " +
            $"from UnteraktenDrittbeteiligte " +
            $"where Aktenlink = :Id and Email <> ''",

            $"Select Aktenlink as AutoRel, 0 as MasterArt, AV_Email as Email, {8} as LinkType " +
            $"from UnteraktenDrittbeteiligte " +
            $"where Aktenlink = :Id and AV_Email <> ''",

            $"Select Aktenlink as AutoRel, 0 as MasterArt, GegAn_Email as Email, {9} as LinkType " +
            $"from UnteraktenGegner " +
            $"where Aktenlink = :Id and GegAn_Email <> ''",

            $"Select Aktenlink as AutoRel, 0 as MasterArt, Email, {10} as LinkType " +
            $"from UnteraktenGegner " +
            $"where Aktenlink = :Id and Email <> ''",

            $"Select Aktenlink as AutoRel, 0 as MasterArt, Email, {11} as LinkType " +
            $"from UnteraktenMandanten " +
            $"where Aktenlink = :Id and Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and ad.Email <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and ad.Email <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and ad.Email <> '' and cr.AdressArt = 'G'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and ad.Email2 <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and ad.Email2 <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and ad.Email2 <> '' and cr.AdressArt = 'G'"
        ];

    /// <summary>
    /// Eleven queries that match NotaryQueriesAllDossiers entry for entry, with na.AutoRel = :Id
    /// placed before the e-mail test. Every entry joins NotarAkten, so an :Id that names no
    /// NotarAkten row returns nothing from any of them. Example: :Id is bound to a dossier whose
    /// only linked address is of kind D, with both Email and Email2 set. The list then yields two
    /// rows with MasterArt 1, one with LinkType 26 and one with 28. The extra space before &lt;&gt;
    /// in the Email2 tests does not change the SQL.
    /// </summary>
    private static readonly List<string> NotaryQueriesSingleDossier =
        [
            $"Select na.AutoRel, 1 as MasterArt, ua.Email as Email, {18} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ua.AV_Email as Email, {19} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and AV_Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.GrundbuchamtEMail as Email, {20} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and ni.GrundbuchamtEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.FAGrundEMail as Email, {21} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and ni.FAGrundEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.KatasteramtEMail as Email, {22} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and ni.KatasteramtEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.GemeindeEMail as Email, {23} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and ni.GemeindeEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.Email as Email, {24} as LinkType " +
            $"from NotarImmoKVBeteiligte ni " +
            $"inner join NotarAkten na on ni.MasterALink = na.AutoRel " +
            $"where na.AutoRel = :Id and ni.Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {25} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and ad.Email <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {26} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and ad.Email <> '' and ncr.AdressArt = 'D'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {27} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and ad.Email2  <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {28} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and ad.Email2  <> '' and ncr.AdressArt = 'D'"
        ];

    /// <summary>
    /// Twenty-two queries with the same LinkType set as InsolvencyQueriesAllDossiers, each filtered
    /// to the InsoAkte row whose AutoRel equals :Id. Here 45 and 48 come right after 38 instead of
    /// at the end. Entry 35 needs no join because it reads the InsoAkte row directly. Every other
    /// entry joins InsoAkte, so an id with no InsoAkte row gets an empty result from all of them.
    /// StatusKz is not tested; the single active list adds that condition.
    /// </summary>
    private static readonly List<string> InsolvencyQueriesSingleDossier =
        [

            $"Select a.Autorel, 2 as MasterArt, au.EMail as Email, {29} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where a.AutoRel = :Id and au.EMail <> ''",

            $"Select a.Autorel, 2 as MasterArt, au.Vertreter_EMail as Email, {30} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where a.AutoRel = :Id and au.Vertreter_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.EMail as Email, {31} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and gu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.PE_EMail as Email, {32} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and gu.PE_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.EMail as Email, {33} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and du.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.Vertreter_EMail as Email, {34} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and du.Vertreter_EMail <> ''",

            $"Select Autorel, 2 as MasterArt, EMail as Email, {35} as LinkType " +
            $"from InsoAkte " +
            $"where AutoRel = :Id and EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, ku.EMail as Email, {36} as LinkType " +
            $"from KreditorenUnterakten ku " +
            $"inner join InsoAkte ia on ku.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ku.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.EMail as Email, {37} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and mgu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.Vertreter_EMail as Email, {38} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and mgu.Vertreter_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, anf.EMail as Email, {45} as LinkType " +
            $"from AnfechtungsgegnerUnterakten anf " +
            $"inner join InsoAkte ia on anf.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and anf.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, glbu.EMail as Email, {48} as LinkType " +
            $"from GlbausschussUnterakten glbu " +
            $"inner join InsoAkte ia on glbu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and glbu.EMail <> ''",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {39} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email<> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {40} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email<> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {41} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email<> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {42} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email2 <> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {43} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email2 <> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {44} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email2 <> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {46} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {47} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email2<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {49} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email <> '' and icr.AdressArt = 'X'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {50} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ad.Email2 <> '' and icr.AdressArt = 'X'"
        ];

    /// <summary>
    /// Each entry returns one column, AutoRel, listing dossiers that have a related row changed in
    /// the window. The test LastChangeDate &gt; :FromDate and &lt;= :ToDate leaves the window open
    /// at the start and closed at the end. Example: with FromDate 10:00 and ToDate 11:00, a change
    /// at 10:00 is left out and one at 11:00 is taken. When one window's ToDate is the next
    /// window's FromDate, each change is therefore reported by exactly one of them. These queries
    /// neither join Akten nor test StatusKz. DISTINCT and UNION remove duplicates only within one
    /// query, so the same AutoRel can come from several entries.
    /// </summary>
    private static readonly List<string> ChangedLawyerDossierQueries =
        [
            "SELECT DISTINCT Aktenlink AS AutoRel FROM UnteraktenDrittbeteiligte " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT Aktenlink AS AutoRel FROM UnteraktenGegner " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT Aktenlink AS AutoRel FROM UnteraktenMandanten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT Aktenlink AS AutoRel FROM CrossPtr " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate " +
            "UNION " +
            "SELECT DISTINCT Aktenlink AS AutoRel FROM CrossPtr " +
            $"WHERE AdressLink IN (SELECT AutoRel FROM RagShared.Adressen WHERE LastChangeDate > :FromDate AND LastChangeDate <= :ToDate) "
        ];

    /// <summary>
    /// Four change queries for NotarAkten ids. They use the same link columns as the notary e-mail
    /// queries: AktenLink for UAktenNotaraktenbeteiligte and NotarImmoKV, and MasterALink for
    /// NotarImmoKVBeteiligte. The last entry combines two sets: dossiers whose NotarCrossPtr row
    /// changed in the window, and dossiers that point to a RagShared.Adressen row that changed in
    /// it, whatever the pointer's own date. UNION removes duplicates across both halves, so a
    /// dossier whose pointer and address both changed appears once. There is no AdressArt filter,
    /// so a changed pointer of any kind counts, not only B and D.
    /// </summary>
    private static readonly List<string> ChangedNotaryDossierQueries =
        [
            "SELECT DISTINCT Aktenlink AS AutoRel FROM UAktenNotaraktenbeteiligte " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT Aktenlink AS AutoRel FROM NotarImmoKV " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT MasterALink AS AutoRel FROM NotarImmoKVBeteiligte " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT Aktenlink AS AutoRel FROM NotarCrossPtr " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate " +
            "UNION " +
            "SELECT DISTINCT Aktenlink AS AutoRel FROM NotarCrossPtr " +
            $"WHERE AdressLink IN (SELECT AutoRel FROM RagShared.Adressen WHERE LastChangeDate > :FromDate AND LastChangeDate <= :ToDate) "
        ];

    /// <summary>
    /// Eight change queries for InsoAkte ids. There is one for each of the seven sub-tables the
    /// insolvency e-mail queries read, each through InsoAkteLink. The eighth covers InsoCrossPtr
    /// together with changed addresses, built the same way as in the lawyer and notary lists. The
    /// e-mail columns are not tested, so a change in the window on any linked row lists the
    /// dossier, even if that row holds no e-mail. Like the other unfiltered change lists, it
    /// neither joins InsoAkte nor tests StatusKz.
    /// </summary>
    private static readonly List<string> ChangedInsolvencyDossierQueries =
        [
            "SELECT DISTINCT InsoAkteLink AS AutoRel FROM ArbeitnehmerUnterakten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT InsoAkteLink AS AutoRel FROM GlaeubigerUnterakten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT InsoAkteLink AS AutoRel FROM DrittbeteiligteUnterakten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT InsoAkteLink AS AutoRel FROM AnfechtungsgegnerUnterakten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT InsoAkteLink AS AutoRel FROM KreditorenUnterakten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT InsoAkteLink AS AutoRel FROM MasseGlbgUnterakten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT InsoAkteLink AS AutoRel FROM GlbausschussUnterakten " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate ",

            "SELECT DISTINCT InsoAktelink AS AutoRel FROM InsoCrossPtr " +
            "WHERE LastChangeDate > :FromDate and LastChangeDate <= :ToDate " +
            "UNION " +
            "SELECT DISTINCT InsoAktelink AS AutoRel FROM InsoCrossPtr " +
            $"WHERE AdressLink IN (SELECT AutoRel FROM RagShared.Adressen WHERE LastChangeDate > :FromDate AND LastChangeDate <= :ToDate) "
        ];

    /// <summary>
    /// The same seventeen queries as LawyerQueriesAllDossiers, with StatusKz = 0 added on Akten.
    /// The Instanz entries test the column on Akten directly; the others test it through alias a
    /// after the join. A dossier whose StatusKz is anything else, including NULL, yields no rows
    /// here. A new lawyer e-mail source belongs in all four lawyer e-mail lists with the same
    /// LinkType. Otherwise which rows appear would depend on the setting and on whether one dossier
    /// or all dossiers are queried.
    /// </summary>
    private static readonly List<string> LawyerQueriesActiveDossiers =
        [
            
            $"Select AutoRel, 0 as MasterArt, Instanz_0_KoAnwaltSBEMail as Email, {1} as LinkType " +
            $"from Akten " +
            $"where StatusKz = 0 and Instanz_0_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_1_KoAnwaltSBEMail as Email, {2} as LinkType " +
            $"from Akten " +
            $"where StatusKz = 0 and Instanz_1_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_2_KoAnwaltSBEMail as Email, {3} as LinkType " +
            $"from Akten " +
            $"where StatusKz = 0 and Instanz_2_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_3_KoAnwaltSBEMail as Email, {4} as LinkType " +
            $"from Akten " +
            $"where StatusKz = 0 and Instanz_3_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_4_KoAnwaltSBEMail as Email, {5} as LinkType " +
            $"from Akten " +
            $"where StatusKz = 0 and Instanz_4_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_5_KoAnwaltSBEMail as Email, {6} as LinkType " +
            $"from Akten " +
            $"where StatusKz = 0 and Instanz_5_KoAnwaltSBEMail <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ud.Email as Email, {7} as LinkType " +
            $"from UnteraktenDrittbeteiligte ud " +
            $"inner join Akten a on ud.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ud.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ud.AV_Email as Email, {8} as LinkType " +
            $"from UnteraktenDrittbeteiligte ud " +
            $"inner join Akten a on ud.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ud.AV_Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ug.GegAn_Email as Email, {9} as LinkType " +
            $"from UnteraktenGegner ug " +
            $"inner join Akten a on ug.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ug.GegAn_Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ug.Email as Email, {10} as LinkType " +
            $"from UnteraktenGegner ug " +
            $"inner join Akten a on ug.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ug.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, um.Email as Email, {11} as LinkType " +
            $"from UnteraktenMandanten um " +
            $"inner join Akten a on um.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and um.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ad.Email <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ad.Email <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ad.Email <> '' and cr.AdressArt = 'G'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ad.Email2 <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ad.Email2 <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.StatusKz = 0 and ad.Email2 <> '' and cr.AdressArt = 'G'"
        ];

    /// <summary>
    /// Eleven notary queries with na.StatusKz = 0 added, one for each LinkType from 18 to 28, in
    /// the same order as the unfiltered list. In the first two entries, Email and AV_Email are
    /// written without the ua alias. The database resolves them against both joined tables, so a
    /// column of the same name added to NotarAkten would make those references ambiguous. The
    /// address entries keep the B and D kinds and the separate Email2 values 27 and 28.
    /// </summary>
    private static readonly List<string> NotaryQueriesActiveDossiers =
        [
            $"Select na.AutoRel, 1 as MasterArt, ua.Email as Email, {18} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where na.StatusKz = 0 and Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ua.AV_Email as Email, {19} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where na.StatusKz = 0 and AV_Email <> ''",
                                                                              
            $"Select na.AutoRel, 1 as MasterArt, ni.GrundbuchamtEMail as Email, {20} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.StatusKz = 0 and ni.GrundbuchamtEMail <> ''",
                                                                              
            $"Select na.AutoRel, 1 as MasterArt, ni.FAGrundEMail as Email, {21} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.StatusKz = 0 and ni.FAGrundEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.KatasteramtEMail as Email, {22} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.StatusKz = 0 and ni.KatasteramtEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.GemeindeEMail as Email, {23} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.StatusKz = 0 and ni.GemeindeEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.Email as Email, {24} as LinkType " +
            $"from NotarImmoKVBeteiligte ni " +
            $"inner join NotarAkten na on ni.MasterALink = na.AutoRel " +
            $"where na.StatusKz = 0 and ni.Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {25} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.StatusKz = 0 and ad.Email <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {26} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.StatusKz = 0 and ad.Email <> '' and ncr.AdressArt = 'D'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {27} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.StatusKz = 0 and ad.Email2 <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {28} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.StatusKz = 0 and ad.Email2 <> '' and ncr.AdressArt = 'D'"
        ];

    /// <summary>
    /// Twenty-two insolvency queries with StatusKz = 0 on InsoAkte. They follow the order of the
    /// single-dossier list, not the all-dossiers one. Entry 35 tests StatusKz and EMail on the same
    /// InsoAkte row, so a dossier with any other status gives no row even when its own e-mail is
    /// filled. Each row keeps MasterArt 2 and the LinkType of its counterpart in every other
    /// insolvency e-mail list.
    /// </summary>
    private static readonly List<string> InsolvencyQueriesActiveDossiers =
        [
            $"Select a.Autorel, 2 as MasterArt, au.EMail as Email, {29} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where a.StatusKz = 0 and au.EMail <> ''",

            $"Select a.Autorel, 2 as MasterArt, au.Vertreter_EMail as Email, {30} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where a.StatusKz = 0 and au.Vertreter_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.EMail as Email, {31} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and gu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.PE_EMail as Email, {32} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and gu.PE_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.EMail as Email, {33} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and du.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.Vertreter_EMail as Email, {34} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and du.Vertreter_EMail <> ''",

            $"Select Autorel, 2 as MasterArt, EMail as Email, {35} as LinkType " +
            $"from InsoAkte " +
            $"where StatusKz = 0 and EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, ku.EMail as Email, {36} as LinkType " +
            $"from KreditorenUnterakten ku " +
            $"inner join InsoAkte ia on ku.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ku.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.EMail as Email, {37} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and mgu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.Vertreter_EMail as Email, {38} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and mgu.Vertreter_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, anf.EMail as Email, {45} as LinkType " +
            $"from AnfechtungsgegnerUnterakten anf " +
            $"inner join InsoAkte ia on anf.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and anf.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, glbu.EMail as Email, {48} as LinkType " +
            $"from GlbausschussUnterakten glbu " +
            $"inner join InsoAkte ia on glbu.InsoAkteLink = ia.Autorel " +
            $"where ia.StatusKz = 0 and glbu.EMail <> ''",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {39} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {40} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {41} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {42} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {43} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {44} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {46} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {47} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email2<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {49} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email <> '' and icr.AdressArt = 'X'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {50} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'X'"
        ];

    /// <summary>
    /// Combines both filters: AutoRel = :Id and StatusKz = 0. Unlike LawyerQueriesSingleDossier,
    /// the entries for LinkType 7 to 11 join Akten here, because StatusKz is a column of Akten.
    /// Every entry therefore returns nothing when the bound dossier has another status or does not
    /// exist. Example: :Id is bound to a dossier with StatusKz 0 that has one UnteraktenGegner row
    /// with both GegAn_Email and Email filled, and nothing else. The list then gives exactly two
    /// rows, with LinkType 9 and 10.
    /// </summary>
    private static readonly List<string> LawyerQueriesSingleActiveDossier =
        [

            $"Select AutoRel, 0 as MasterArt, Instanz_0_KoAnwaltSBEMail as Email, {1} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and StatusKz = 0 and Instanz_0_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_1_KoAnwaltSBEMail as Email, {2} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and StatusKz = 0 and Instanz_1_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_2_KoAnwaltSBEMail as Email, {3} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and StatusKz = 0 and Instanz_2_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_3_KoAnwaltSBEMail as Email, {4} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and StatusKz = 0 and Instanz_3_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_4_KoAnwaltSBEMail as Email, {5} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and StatusKz = 0 and Instanz_4_KoAnwaltSBEMail <> ''",

            $"Select AutoRel, 0 as MasterArt, Instanz_5_KoAnwaltSBEMail as Email, {6} as LinkType " +
            $"from Akten " +
            $"where AutoRel = :Id and StatusKz = 0 and Instanz_5_KoAnwaltSBEMail <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ud.Email as Email, {7} as LinkType " +
            $"from UnteraktenDrittbeteiligte ud " +
            $"inner join Akten a on ud.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ud.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ud.AV_Email as Email, {8} as LinkType " +
            $"from UnteraktenDrittbeteiligte ud " +
            $"inner join Akten a on ud.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ud.AV_Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ug.GegAn_Email as Email, {9} as LinkType " +
            $"from UnteraktenGegner ug " +
            $"inner join Akten a on ug.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ug.GegAn_Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ug.Email as Email, {10} as LinkType " +
            $"from UnteraktenGegner ug " +
            $"inner join Akten a on ug.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ug.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, um.Email as Email, {11} as LinkType " +
            $"from UnteraktenMandanten um " +
            $"inner join Akten a on um.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and um.Email <> ''",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ad.Email <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ad.Email <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ad.Email <> '' and cr.AdressArt = 'G'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {12} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ad.Email2 <> '' and cr.AdressArt = 'M'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {13} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ad.Email2 <> '' and cr.AdressArt = 'D'",

            $"Select a.AutoRel, 0 as MasterArt, ad.Email2 as Email, {14} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.CrossPtr cr on cr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.Akten a on cr.Aktenlink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and ad.Email2 <> '' and cr.AdressArt = 'G'"
        ];

    /// <summary>
    /// Eleven notary queries limited to na.AutoRel = :Id and na.StatusKz = 0, otherwise identical
    /// to NotaryQueriesSingleDossier entry for entry. Both conditions sit on the joined NotarAkten
    /// row. For a dossier with any other status, the whole list returns an empty result rather than
    /// an error. From the rows alone, a caller cannot tell that case apart from a dossier that
    /// simply has no e-mails.
    /// </summary>
    private static readonly List<string> NotaryQueriesSingleActiveDossier =
        [
            $"Select na.AutoRel, 1 as MasterArt, ua.Email as Email, {18} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ua.AV_Email as Email, {19} as LinkType " +
            $"from UAktenNotaraktenbeteiligte ua " +
            $"inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and AV_Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.GrundbuchamtEMail as Email, {20} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ni.GrundbuchamtEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.FAGrundEMail as Email, {21} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ni.FAGrundEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.KatasteramtEMail as Email, {22} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ni.KatasteramtEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.GemeindeEMail as Email, {23} as LinkType " +
            $"from NotarImmoKV ni " +
            $"inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ni.GemeindeEMail <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ni.Email as Email, {24} as LinkType " +
            $"from NotarImmoKVBeteiligte ni " +
            $"inner join NotarAkten na on ni.MasterALink = na.AutoRel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ni.Email <> ''",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {25} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ad.Email <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email as Email, {26} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ad.Email <> '' and ncr.AdressArt = 'D'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {27} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ad.Email2  <> '' and ncr.AdressArt = 'B'",

            $"Select na.AutoRel, 1 as MasterArt, ad.Email2 as Email, {28} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join WinMACS.NotarCrossPtr ncr on ncr.AdressLink = ad.Autorel " +
            $"inner join WinMACS.NotarAkten na on ncr.Aktenlink = na.Autorel " +
            $"where na.AutoRel = :Id and na.StatusKz = 0 and ad.Email2  <> '' and ncr.AdressArt = 'D'"
        ];

    /// <summary>
    /// Twenty-two insolvency queries filtered to one InsoAkte row by :Id and to StatusKz = 0, in
    /// the same order as InsolvencyQueriesSingleDossier. The first two entries alias InsoAkte as a
    /// and the rest as ia. An alias is local to its own query, so the conditions mean the same. A
    /// change to any query here should be mirrored in the other three insolvency e-mail lists, so
    /// that each LinkType keeps one meaning under every setting.
    /// </summary>
    private static readonly List<string> InsolvencyQueriesSingleActiveDossier =
        [

            $"Select a.Autorel, 2 as MasterArt, au.EMail as Email, {29} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and au.EMail <> ''",

            $"Select a.Autorel, 2 as MasterArt, au.Vertreter_EMail as Email, {30} as LinkType " +
            $"from ArbeitnehmerUnterakten au " +
            $"inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            $"where a.AutoRel = :Id and a.StatusKz = 0 and au.Vertreter_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.EMail as Email, {31} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and gu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, gu.PE_EMail as Email, {32} as LinkType " +
            $"from GlaeubigerUnterakten gu " +
            $"inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and gu.PE_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.EMail as Email, {33} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and du.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, du.Vertreter_EMail as Email, {34} as LinkType " +
            $"from DrittbeteiligteUnterakten du " +
            $"inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and du.Vertreter_EMail <> ''",

            $"Select Autorel, 2 as MasterArt, EMail as Email, {35} as LinkType " +
            $"from InsoAkte " +
            $"where AutoRel = :Id and StatusKz = 0 and EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, ku.EMail as Email, {36} as LinkType " +
            $"from KreditorenUnterakten ku " +
            $"inner join InsoAkte ia on ku.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ku.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.EMail as Email, {37} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and mgu.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, mgu.Vertreter_EMail as Email, {38} as LinkType " +
            $"from MasseGlbgUnterakten mgu " +
            $"inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and mgu.Vertreter_EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, anf.EMail as Email, {45} as LinkType " +
            $"from AnfechtungsgegnerUnterakten anf " +
            $"inner join InsoAkte ia on anf.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and anf.EMail <> ''",

            $"Select ia.Autorel, 2 as MasterArt, glbu.EMail as Email, {48} as LinkType " +
            $"from GlbausschussUnterakten glbu " +
            $"inner join InsoAkte ia on glbu.InsoAkteLink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and glbu.EMail <> ''",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {39} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {40} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {41} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {42} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'M'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {43} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'D'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {44} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'G'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {46} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {47} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email2<> '' and icr.AdressArt = 'F'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email as Email, {49} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email <> '' and icr.AdressArt = 'X'",

            $"Select ia.AutoRel, 2 as MasterArt, ad.Email2 as Email, {50} as LinkType " +
            $"from RagShared.Adressen ad " +
            $"inner join InsoMACS.InsoCrossPtr icr on icr.AdressLink = ad.Autorel " +
            $"inner join InsoMACS.InsoAkte ia on icr.InsoAktelink = ia.Autorel " +
            $"where ia.AutoRel = :Id and ia.StatusKz = 0 and ad.Email2 <> '' and icr.AdressArt = 'X'"
        ];

    /// <summary>
    /// Change queries used when only StatusKz = 0 dossiers count. The first three join Akten to
    /// test the status and take LastChangeDate from the sub-table, using the same half-open window
    /// as the unfiltered list. The fourth builds a derived table s1 of (Aktenlink, AdressArt) pairs
    /// from changed WinMACS.CrossPtr rows and from pointers to changed addresses. It keeps the
    /// kinds M, G and D that the lawyer address e-mail queries read, then returns the Akten rows in
    /// that set. Because IN only tests membership, each Akten row comes back at most once, even
    /// when several of its pointers qualify.
    /// </summary>
    private static readonly List<string> ChangedActiveLawyerDossierQueries =
        [
            "Select Distinct a.AutoRel from UnteraktenDrittbeteiligte ud " +
            "inner join Akten a on ud.Aktenlink = a.Autorel " +
            "where a.StatusKz = 0 and ud.LastChangeDate > :FromDate and ud.LastChangeDate <= :ToDate",

            "Select Distinct a.AutoRel from UnteraktenGegner ug " +
            "inner join Akten a on ug.Aktenlink = a.Autorel " +
            "where a.StatusKz = 0 and ug.LastChangeDate > :FromDate and ug.LastChangeDate <= :ToDate",

            "Select Distinct a.AutoRel from UnteraktenMandanten um " +
            "inner join Akten a on um.Aktenlink = a.Autorel " +
            "where a.StatusKz = 0 and um.LastChangeDate > :FromDate and um.LastChangeDate <= :ToDate",

            "SELECT a.AutoRel " +
            "FROM WinMACS.Akten a " +
            "WHERE a.StatusKz = 0 " +
            "AND a.Autorel IN (SELECT Aktenlink FROM " +
            "(SELECT cr.Aktenlink, cr.AdressArt " +
            "FROM WinMACS.CrossPtr cr " +
            "WHERE cr.LastChangeDate > :FromDate AND cr.LastChangeDate <= :ToDate " +
            "UNION " +
            "SELECT cr.Aktenlink, cr.AdressArt " +
            "FROM WinMACS.CrossPtr cr " +
            $"WHERE cr.AdressLink IN (SELECT ad.Autorel FROM RagShared.Adressen ad WHERE ad.LastChangeDate > :FromDate AND ad.LastChangeDate <= :ToDate)) AS s1 " +
            "WHERE AdressArt IN ('M', 'G', 'D'));"
        ];

    /// <summary>
    /// Notary counterpart of the active change list. Three sub-table queries join NotarAkten for
    /// the status test, and a fourth checks NotarCrossPtr and RagShared.Adressen changes. The
    /// fourth keeps only AdressArt B and D, the two kinds the notary address e-mail queries read. A
    /// changed pointer of any other kind therefore lists the dossier in ChangedNotaryDossierQueries
    /// but not here. Example: an address changed at 10:30 and linked as kind B to a StatusKz 0
    /// notary dossier is found for FromDate 10:00 and ToDate 11:00.
    /// </summary>
    private static readonly List<string> ChangedActiveNotaryDossierQueries =
        [
            "Select Distinct na.AutoRel from UAktenNotaraktenbeteiligte ua " +
            "inner join NotarAkten na on ua.AktenLink = na.AutoRel " +
            "where na.StatusKz = 0 and ua.LastChangeDate > :FromDate and ua.LastChangeDate <= :ToDate",

            "Select Distinct na.AutoRel from NotarImmoKV ni " +
            "inner join NotarAkten na on ni.AktenLink = na.AutoRel " +
            "where na.StatusKz = 0 and ni.LastChangeDate > :FromDate and ni.LastChangeDate <= :ToDate",

            "Select Distinct na.AutoRel from NotarImmoKVBeteiligte ni " +
            "inner join NotarAkten na on ni.MasterALink = na.AutoRel " +
            "where na.StatusKz = 0 and ni.LastChangeDate > :FromDate and ni.LastChangeDate <= :ToDate",

            "SELECT na.AutoRel " +
            "FROM WinMACS.NotarAkten na " +
            "WHERE na.StatusKz = 0 " +
            "AND na.Autorel IN (SELECT Aktenlink FROM " +
            "(SELECT ncr.Aktenlink, ncr.AdressArt " +
            "FROM WinMACS.NotarCrossPtr ncr " +
            "WHERE ncr.LastChangeDate > :FromDate AND ncr.LastChangeDate <= :ToDate " +
            "UNION " +
            "SELECT ncr.Aktenlink, ncr.AdressArt " +
            "FROM WinMACS.NotarCrossPtr ncr " +
            $"WHERE ncr.AdressLink IN (SELECT ad.Autorel FROM RagShared.Adressen ad WHERE ad.LastChangeDate > :FromDate AND ad.LastChangeDate <= :ToDate)) AS s1 " +
            "WHERE AdressArt IN ('B', 'D'));"
        ];

    /// <summary>
    /// Insolvency counterpart with seven sub-table queries, each joined to InsoAkte for StatusKz =
    /// 0, plus one query over InsoMACS.InsoCrossPtr. That last query keeps the five kinds M, G, D,
    /// F and X. These match the InsoCrossPtr e-mail queries with LinkType 39 to 44, 46, 47, 49 and
    /// 50. Its derived table selects InsoAktelink, which the outer IN compares with ia.Autorel.
    /// Whatever the alias or spelling, every entry returns the InsoAkte key as its only column.
    /// </summary>
    private static readonly List<string> ChangedActiveInsolvencyDossierQueries =
        [
            "Select Distinct a.Autorel from ArbeitnehmerUnterakten au " +
            "inner join InsoAkte a on au.InsoAkteLink = a.Autorel " +
            "where a.StatusKz = 0 and au.LastChangeDate > :FromDate and au.LastChangeDate <= :ToDate",

            "Select Distinct ia.Autorel from GlaeubigerUnterakten gu " +
            "inner join InsoAkte ia on gu.InsoAkteLink = ia.Autorel " +
            "where ia.StatusKz = 0 and gu.LastChangeDate > :FromDate and gu.LastChangeDate <= :ToDate",

            "Select Distinct ia.Autorel from DrittbeteiligteUnterakten du " +
            "inner join InsoAkte ia on du.InsoAkteLink = ia.Autorel " +
            "where ia.StatusKz = 0 and du.LastChangeDate > :FromDate and du.LastChangeDate <= :ToDate",

            "Select Distinct ia.AutoRel from AnfechtungsgegnerUnterakten anf " +
            "inner join InsoAkte ia on anf.InsoAkteLink = ia.Autorel " +
            "where ia.StatusKz = 0 and anf.LastChangeDate > :FromDate and anf.LastChangeDate <= :ToDate",

            "Select Distinct ia.Autorel from KreditorenUnterakten ku " +
            "inner join InsoAkte ia on ku.InsoAkteLink = ia.Autorel " +
            "where ia.StatusKz = 0 and ku.LastChangeDate > :FromDate and ku.LastChangeDate <= :ToDate",

            "Select Distinct ia.Autorel from MasseGlbgUnterakten mgu " +
            "inner join InsoAkte ia on mgu.InsoAkteLink = ia.Autorel " +
            "where ia.StatusKz = 0 and mgu.LastChangeDate > :FromDate and mgu.LastChangeDate <= :ToDate",

            "Select Distinct ia.Autorel from GlbausschussUnterakten glbu " +
            "inner join InsoAkte ia on glbu.InsoAkteLink = ia.Autorel " +
            "where ia.StatusKz = 0 and glbu.LastChangeDate > :FromDate and glbu.LastChangeDate <= :ToDate",

            "SELECT ia.AutoRel " +
            "FROM InsoMACS.InsoAkte ia " +
            "WHERE ia.StatusKz = 0 " +
            "AND ia.Autorel IN (SELECT InsoAktelink FROM " +
            "(SELECT icr.InsoAktelink, icr.AdressArt " +
            "FROM InsoMACS.InsoCrossPtr icr " +
            "WHERE icr.LastChangeDate > :FromDate AND icr.LastChangeDate <= :ToDate " +
            "UNION " +
            "SELECT icr.InsoAktelink, icr.AdressArt " +
            "FROM InsoMACS.InsoCrossPtr icr " +
            $"WHERE icr.AdressLink IN (SELECT ad.Autorel FROM RagShared.Adressen ad WHERE ad.LastChangeDate > :FromDate AND ad.LastChangeDate <= :ToDate)) AS s1 " +
            "WHERE AdressArt IN ('M', 'G', 'D', 'F', 'X'));"
        ];

    // Methode, die je nach Einstellung die Abfragen für alle Dossiers oder für die aktiven Dossiers zurückgibt
    public static List<string> GetLawyerQueriesDossiers()
    {
        // True selects the seventeen unfiltered lawyer queries and false selects the StatusKz = 0
        // variants. Both lists carry the same LinkType values, so the rows have the same shape
        // either way and only the set of dossiers differs. The setting is read on every call and
        // nothing here stores the choice. A value change that AppSettingsReader reports therefore
        // takes effect on the next call. The list returned is the shared static instance, not a
        // copy.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? LawyerQueriesAllDossiers
            : LawyerQueriesActiveDossiers;
    }

    /// <summary>
    /// Returns the notary e-mail queries covering all dossiers at once. They have no bind
    /// parameters, there are eleven entries whichever list is chosen, and each row holds AutoRel,
    /// MasterArt 1, Email and LinkType. The same List object is returned on every call, so a caller
    /// that wants to add its own query should copy the list first.
    /// </summary>
    public static List<string> GetNotaryQueriesDossiers()
    {
        // Reads the same key as the other eight getters. If the key changes between two calls,
        // notary rows for dossiers whose StatusKz is not 0 appear in one result but not the other.
        // The ternary returns the field itself, so no list is allocated per call.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? NotaryQueriesAllDossiers
            : NotaryQueriesActiveDossiers;
    }

    /// <summary>
    /// Despite AllDossiers in its name, this getter behaves like the lawyer and notary getters: it
    /// returns the StatusKz = 0 list when the setting is false. Either list holds twenty-two
    /// queries covering LinkType 29 to 50, with MasterArt 2 and no bind parameters.
    /// </summary>
    public static List<string> GetInsolvencyQueriesAllDossiers()
    {
        // The two candidate lists order their entries differently. The all-dossiers list ends with
        // 48 and 45, while the active list puts them right after 38. A caller that matches results
        // to list positions would see the order shift when the setting flips. One that reads
        // LinkType from each row is unaffected.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? InsolvencyQueriesAllDossiers
            : InsolvencyQueriesActiveDossiers;
    }

    /// <summary>
    /// Returns four queries, each needing :FromDate and :ToDate bound and each returning a single
    /// AutoRel column of Akten ids. With the setting true, every dossier with a change in the
    /// window is listed. With it false, only StatusKz = 0 dossiers are listed, and the
    /// cross-pointer query is also narrowed to the kinds M, G and D.
    /// </summary>
    public static List<string> GetChangedLawyerDossierQueries()
    {
        // This getter and GetLawyerQueriesDossiers read the same key. As long as the setting does
        // not change between the two calls, the changed ids are filtered by status the same way as
        // the e-mail queries. A window where FromDate equals ToDate matches nothing, because no
        // date is both greater than a value and at most that same value.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? ChangedLawyerDossierQueries
            : ChangedActiveLawyerDossierQueries;
    }

    /// <summary>
    /// Returns four NotarAkten change queries with :FromDate and :ToDate parameters. Each entry
    /// returns AutoRel only, with no e-mail or LinkType column. The ids match the AutoRel that the
    /// notary e-mail queries return with MasterArt 1.
    /// </summary>
    public static List<string> GetChangedNotaryDossierQueries()
    {
        // True picks the unfiltered list, which counts a changed NotarCrossPtr row of any
        // AdressArt. False picks the active list, which also requires StatusKz = 0 on NotarAkten
        // and counts only kinds B and D. Example: a kind-D pointer on a StatusKz 0 dossier,
        // changed inside the window, is found by both lists. A pointer of another kind is found
        // only by the first.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? ChangedNotaryDossierQueries
            : ChangedActiveNotaryDossierQueries;
    }

    /// <summary>
    /// Returns eight InsoAkte change queries: seven for the sub-tables and one for InsoCrossPtr
    /// together with changed addresses, each needing :FromDate and :ToDate. The ids returned match
    /// the AutoRel of rows with MasterArt 2 in the insolvency e-mail queries.
    /// </summary>
    public static List<string> GetChangedInsolvencyDossierQueries()
    {
        // The active variant joins InsoAkte in every entry. The unfiltered variant does not join
        // it at all, so its ids come straight from the link columns InsoAkteLink and InsoAktelink.
        // Combining the results of several entries can give the same id more than once, because
        // each entry removes duplicates only within itself.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? ChangedInsolvencyDossierQueries
            : ChangedActiveInsolvencyDossierQueries;
    }

    /// <summary>
    /// Returns seventeen lawyer e-mail queries scoped to one Akten id. Every entry contains :Id, so
    /// the caller has to bind it on each query it runs. The rows use the same LinkType values as
    /// the all-dossiers queries: 1 to 14, with 12 to 14 each coming from two entries.
    /// </summary>
    public static List<string> GetLawyerQueriesSingleDossier()
    {
        // When the setting is false, the single active list is used, and a dossier whose StatusKz
        // is not 0 gives no rows at all. When it is true, the sub-table entries for LinkType 7 to
        // 11 skip Akten entirely and filter only on Aktenlink = :Id.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? LawyerQueriesSingleDossier
            : LawyerQueriesSingleActiveDossier;
    }

    /// <summary>
    /// Returns eleven notary e-mail queries scoped by :Id to one NotarAkten row. Every entry joins
    /// NotarAkten, so an id that appears only in a link column, with no NotarAkten row behind it,
    /// returns nothing.
    /// </summary>
    public static List<string> GetNotaryQueriesSingleDossier()
    {
        // Example: the setting is false and :Id is bound to a NotarAkten row whose StatusKz is 1.
        // Every query in the chosen list then has a false condition, and the combined result is
        // empty. With the setting true, the same id returns its notary e-mails as usual.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? NotaryQueriesSingleDossier
            : NotaryQueriesSingleActiveDossier;
    }

    /// <summary>
    /// Returns twenty-two insolvency e-mail queries for the one InsoAkte id bound to :Id. In either
    /// list, each LinkType from 29 to 50 appears exactly once.
    /// </summary>
    public static List<string> GetInsolvencyQueriesSingleDossier()
    {
        // Both candidate lists share the same entry order, so a query keeps its position when the
        // setting flips, unlike with the all-dossiers insolvency getter. The only difference
        // between them is the added StatusKz = 0 condition.
        return AppSettingsReader.GetBoolValue("Caches:AddressCache:AllDossiers")
            ? InsolvencyQueriesSingleDossier
            : InsolvencyQueriesSingleActiveDossier;
    }
}
