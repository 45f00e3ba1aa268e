/*
 * Maps each dossier mail link type to the German tooltip text that explains where a matched mail
 * address came from. Many types share one text; for example, Plaintiff, ClientMail and
 * MailPlaintifforDefendant all give the client wording, and two groups of three types fall through
 * to a common text. Types not listed return null, so callers must handle a missing tooltip.
 */
using Valrarix.GlobalConstants;

namespace Valrarix.Aktenfinder.Util
{
	public class MailTableLinkTypeMapper
	{
		/// <summary>
		/// Static although the class is not, so it is called on the type without an instance.
		/// </summary>
		public static string GetTooltip(DossierMailTableLinkType type)
		{
			switch (type)
			{
				// These six cases name the court instance stage the address was stored under:
				// pre-court, dunning procedure, first to third instance, and independent evidence
				// procedure.
				case DossierMailTableLinkType.DispatchUserBox: return "Mail-Adresse aus Gerichtsinstanz: Vorgerichtlich";
				case DossierMailTableLinkType.ReminderProcess: return "Mail-Adresse aus Gerichtsinstanz: Mahnverfahren";
				case DossierMailTableLinkType.OriginInstance: return "Mail-Adresse aus Gerichtsinstanz: 1. Instanz";
				case DossierMailTableLinkType.SecondInstance: return "Mail-Adresse aus Gerichtsinstanz: 2. Instanz";
				case DossierMailTableLinkType.ThirdInstance: return "Mail-Adresse aus Gerichtsinstanz: 3. Instanz";
				case DossierMailTableLinkType.StandAloneEvidenceProcedure: return "Mail-Adresse aus Gerichtsinstanz: Selbstständiges Beweisverfahren";
				// From here the texts refer to parties recorded in a sub-file (Unterakte): third
				// parties, their lawyers, opposing counsel, opponents and clients.
				case DossierMailTableLinkType.SubjectMail: return "Mail-Adresse eines Drittbeteiligten in einer Unterakte";
				case DossierMailTableLinkType.ThirdMemberLawAttorneyDispatchOut: return "Mail-Adresse eines anwaltlichen Vertreters eines Drittbeteiligten in einer Unterakte";
				case DossierMailTableLinkType.OpponentDispatchOut: return "Mail-Adresse eines Gegenanwalts in einer Unterakte";
				case DossierMailTableLinkType.OpponentMailDispatchOut: return "Mail-Adresse eines Gegners in einer Unterakte";
				case DossierMailTableLinkType.ClientDispatchOut: return "Mail-Adresse eines Mandanten in einer Unterakte";
				// Parties of the main file: clients, opponents and third parties. Witness links
				// are shown as third parties and defendants as opponents.
				case DossierMailTableLinkType.ClientMail: return "Mail-Adresse eines Mandanten";
				case DossierMailTableLinkType.SimpleAnonymous: return "Mail-Adresse eines Drittbeteiligten";
				case DossierMailTableLinkType.Opponent: return "Mail-Adresse eines Gegners";
				case DossierMailTableLinkType.Plaintiff: return "Mail-Adresse eines Mandanten";
				case DossierMailTableLinkType.Witness: return "Mail-Adresse eines Drittbeteiligten";
				case DossierMailTableLinkType.Defendant: return "Mail-Adresse eines Gegners";
				// Other is worded specifically as a notary sub-file party, not as a generic
				// fallback.
				case DossierMailTableLinkType.Other: return "Mail-Adresse eines Notaraktenbeteiligten einer Unterakte";
				case DossierMailTableLinkType.NotaryOthersLawAttorneyDispatchOut: return "Mail-Adresse eines anwaltlichen Vertreters einer notariellen Unterakte";
				// Notarial recipients: the land register, the tax office for property acquisition,
				// the cadastral office and the municipality.
				case DossierMailTableLinkType.RegisterDispatch: return "Mail-Adresse des Grundbuchamts";
				case DossierMailTableLinkType.TaxOfficeDispatch: return "Mail-Adresse eines Finanzamts bzgl. Grunderwerb";
				case DossierMailTableLinkType.LandRegistryOfficeDispatch: return "Mail-Adresse des Katasteramts";
				case DossierMailTableLinkType.LocalCouncilDispatch: return "Mail-Adresse der Gemeinde";
				case DossierMailTableLinkType.MultiJurorDispatchOut: return "Mail-Adresse eines KV Beteiligten";
				// Simple and SimpleDispatch give the generic participant text, while the anonymous
				// variants give the third-party text.
				case DossierMailTableLinkType.Simple: return "Mail-Adresse eines Beteiligten";
				case DossierMailTableLinkType.SimpleAnonymousDispatch: return "Mail-Adresse eines Drittbeteiligten";
				case DossierMailTableLinkType.SimpleDispatch: return "Mail-Adresse eines Beteiligten";
				case DossierMailTableLinkType.SimpleAnonymousDispatchOut: return "Mail-Adresse eines Drittbeteiligten";
				// Employment-related and creditor parties of a sub-file.
				case DossierMailTableLinkType.EmployeeDispatchOut: return "Mail-Adresse des Arbeitnehmers einer Unterakte";
				case DossierMailTableLinkType.EmployeeLawAttorneyDispatchOut: return "Mail-Adresse des Vertreters des Arbeitnehmers einer Unterakte";
				case DossierMailTableLinkType.CreditorDispatchOut: return "Mail-Adresse eines Gläubigers einer Unterakte";
				case DossierMailTableLinkType.MailListDispatchOut: return "Mail-Adresse eines Postempfängers einer Unterakte";
				case DossierMailTableLinkType.ThirdMemberDispatchOut: return "Mail-Adresse eines Drittbeteiligten einer Unterakte";
				case DossierMailTableLinkType.ThirdMemberLawAttorneyComparationRightExchange: return "Mail-Adresse des Vertreters eines Drittbeteiligten einer Unterakte";
				// Insolvency file addresses and their creditor groups.
				case DossierMailTableLinkType.InsolvencyFiledossierMail: return "Mail-Adresse einer Insolvenzakte";
				case DossierMailTableLinkType.InsolvencyFiledossierCreditorMail: return "Mail-Adresse eines Kreditoren einer Unterakte";
				case DossierMailTableLinkType.InsolvencyFiledossierMassCreditorMail: return "Mail-Adresse eines Massegläubigers einer Unterakte";
				case DossierMailTableLinkType.InsolvencyFiledossierMassCreditorLawAttorneyMail: return "Mail-Adresse des Vertreters eines Massegläubigers einer Unterakte";
				// Combined role types reuse the client, third-party and opponent texts.
				case DossierMailTableLinkType.PlaintifforDofendant: return "Mail-Adresse eines Mandanten";
				case DossierMailTableLinkType.Witnessorotherparty: return "Mail-Adresse eines Drittbeteiligten";
				case DossierMailTableLinkType.Opponentor: return "Mail-Adresse eines Gegners";
				case DossierMailTableLinkType.MailPlaintifforDefendant: return "Mail-Adresse eines Mandanten";
				case DossierMailTableLinkType.MailWitnessorotherparty: return "Mail-Adresse eines Drittbeteiligten";
				case DossierMailTableLinkType.MailOpponentor: return "Mail-Adresse eines Gegners";
				// These three types fall through to the same contested-party text.
				case DossierMailTableLinkType.Contestingdefendant:
				case DossierMailTableLinkType.Contestingentity:
				case DossierMailTableLinkType.Contestingthirdparty: return "Mail-Adresse eines Anfechtungsgegners";
				// Creditor committee, primary and secondary creditors all share the committee
				// text.
				case DossierMailTableLinkType.Creditorcommittee:
				case DossierMailTableLinkType.Primarycreditor:
				case DossierMailTableLinkType.Secondarycreditor: return "Mail-Adresse eines Gläubigerausschusses";
				// Not a party role: the dossier was matched through its file number.
				case DossierMailTableLinkType.FilenumberLink: return "Gefunden durch Aktenzeichen";
				// Any value not listed yields null rather than a generic text.
				default: return null;
			}
		}
	}
}
