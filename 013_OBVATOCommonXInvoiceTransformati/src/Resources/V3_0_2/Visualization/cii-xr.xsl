<?xml version="1.0" encoding="UTF-8"?>
<!-- Erster Schritt: liest Nummer, Datum, Verkäufer, Käufer, Positionen und Gesamtbetrag einer CII-Rechnung. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:rsm="urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100"
    xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100"
    xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100"
    xmlns:xr="urn:ce.eu:en16931:2017:xoev-de:kosit:standard:xrechnung-1"
    exclude-result-prefixes="rsm ram udt">
  <xsl:output method="xml" encoding="UTF-8"/>
  <xsl:template match="/rsm:CrossIndustryInvoice">
    <xsl:variable name="agreement" select="rsm:SupplyChainTradeTransaction/ram:ApplicableHeaderTradeAgreement"/>
    <xsl:variable name="settlement" select="rsm:SupplyChainTradeTransaction/ram:ApplicableHeaderTradeSettlement"/>
    <xsl:variable name="date" select="rsm:ExchangedDocument/ram:IssueDateTime/udt:DateTimeString"/>
    <xr:invoice>
      <xr:Invoice_number><xsl:value-of select="rsm:ExchangedDocument/ram:ID"/></xr:Invoice_number>
      <xr:Invoice_issue_date><xsl:value-of select="concat(substring($date, 1, 4), '-', substring($date, 5, 2), '-', substring($date, 7, 2))"/></xr:Invoice_issue_date>
      <xr:Invoice_currency_code><xsl:value-of select="$settlement/ram:InvoiceCurrencyCode"/></xr:Invoice_currency_code>
      <xr:SELLER><xr:Seller_name><xsl:value-of select="$agreement/ram:SellerTradeParty/ram:Name"/></xr:Seller_name></xr:SELLER>
      <xr:BUYER><xr:Buyer_name><xsl:value-of select="$agreement/ram:BuyerTradeParty/ram:Name"/></xr:Buyer_name></xr:BUYER>
      <xr:DOCUMENT_TOTALS>
        <xr:Amount_due_for_payment><xsl:value-of select="$settlement/ram:SpecifiedTradeSettlementHeaderMonetarySummation/ram:DuePayableAmount"/></xr:Amount_due_for_payment>
      </xr:DOCUMENT_TOTALS>
      <xsl:for-each select="rsm:SupplyChainTradeTransaction/ram:IncludedSupplyChainTradeLineItem">
        <xr:INVOICE_LINE>
          <xr:Invoice_line_identifier><xsl:value-of select="ram:AssociatedDocumentLineDocument/ram:LineID"/></xr:Invoice_line_identifier>
          <xr:Invoiced_quantity><xsl:value-of select="ram:SpecifiedLineTradeDelivery/ram:BilledQuantity"/></xr:Invoiced_quantity>
          <xr:Invoice_line_net_amount><xsl:value-of select="ram:SpecifiedLineTradeSettlement/ram:SpecifiedTradeSettlementLineMonetarySummation/ram:LineTotalAmount"/></xr:Invoice_line_net_amount>
          <xr:ITEM_INFORMATION><xr:Item_name><xsl:value-of select="ram:SpecifiedTradeProduct/ram:Name"/></xr:Item_name></xr:ITEM_INFORMATION>
        </xr:INVOICE_LINE>
      </xsl:for-each>
    </xr:invoice>
  </xsl:template>
</xsl:stylesheet>
