<?xml version="1.0" encoding="UTF-8"?>
<!-- Erster Schritt: liest Nummer, Datum, Verkäufer, Käufer, Positionen und Gesamtbetrag einer UBL-Rechnung. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:ubl="urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"
    xmlns:cac="urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"
    xmlns:cbc="urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"
    xmlns:xr="urn:ce.eu:en16931:2017:xoev-de:kosit:standard:xrechnung-1"
    exclude-result-prefixes="ubl cac cbc">
  <xsl:output method="xml" encoding="UTF-8"/>
  <xsl:template match="/ubl:Invoice">
    <xr:invoice>
      <xr:Invoice_number><xsl:value-of select="cbc:ID"/></xr:Invoice_number>
      <xr:Invoice_issue_date><xsl:value-of select="cbc:IssueDate"/></xr:Invoice_issue_date>
      <xr:Invoice_currency_code><xsl:value-of select="cbc:DocumentCurrencyCode"/></xr:Invoice_currency_code>
      <xr:SELLER><xr:Seller_name><xsl:value-of select="cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName"/></xr:Seller_name></xr:SELLER>
      <xr:BUYER><xr:Buyer_name><xsl:value-of select="cac:AccountingCustomerParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName"/></xr:Buyer_name></xr:BUYER>
      <xr:DOCUMENT_TOTALS>
        <xr:Amount_due_for_payment><xsl:value-of select="cac:LegalMonetaryTotal/cbc:PayableAmount"/></xr:Amount_due_for_payment>
      </xr:DOCUMENT_TOTALS>
      <xsl:for-each select="cac:InvoiceLine">
        <xr:INVOICE_LINE>
          <xr:Invoice_line_identifier><xsl:value-of select="cbc:ID"/></xr:Invoice_line_identifier>
          <xr:Invoiced_quantity><xsl:value-of select="cbc:InvoicedQuantity"/></xr:Invoiced_quantity>
          <xr:Invoice_line_net_amount><xsl:value-of select="cbc:LineExtensionAmount"/></xr:Invoice_line_net_amount>
          <xr:ITEM_INFORMATION><xr:Item_name><xsl:value-of select="cac:Item/cbc:Name"/></xr:Item_name></xr:ITEM_INFORMATION>
        </xr:INVOICE_LINE>
      </xsl:for-each>
    </xr:invoice>
  </xsl:template>
</xsl:stylesheet>
