<?xml version="1.0" encoding="UTF-8"?>
<!-- Zweiter Schritt: schreibt die Daten des ersten Schritts als HTML-Seite. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:xr="urn:ce.eu:en16931:2017:xoev-de:kosit:standard:xrechnung-1"
    exclude-result-prefixes="xr">
  <xsl:output method="html" encoding="UTF-8" indent="yes"/>
  <xsl:template match="/xr:invoice">
    <html>
      <head>
        <title>Rechnung <xsl:value-of select="xr:Invoice_number"/></title>
      </head>
      <body>
        <h1>Rechnung <xsl:value-of select="xr:Invoice_number"/></h1>
        <table>
          <tr><th>Rechnungsnummer</th><td><xsl:value-of select="xr:Invoice_number"/></td></tr>
          <tr><th>Rechnungsdatum</th><td><xsl:value-of select="xr:Invoice_issue_date"/></td></tr>
          <tr><th>Verkäufer</th><td><xsl:value-of select="xr:SELLER/xr:Seller_name"/></td></tr>
          <tr><th>Käufer</th><td><xsl:value-of select="xr:BUYER/xr:Buyer_name"/></td></tr>
        </table>
        <h2>Positionen</h2>
        <table>
          <tr><th>Position</th><th>Artikel</th><th>Menge</th><th>Nettobetrag</th></tr>
          <xsl:for-each select="xr:INVOICE_LINE">
            <tr>
              <td><xsl:value-of select="xr:Invoice_line_identifier"/></td>
              <td><xsl:value-of select="xr:ITEM_INFORMATION/xr:Item_name"/></td>
              <td><xsl:value-of select="xr:Invoiced_quantity"/></td>
              <td><xsl:value-of select="xr:Invoice_line_net_amount"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <p>Gesamtbetrag: <xsl:value-of select="concat(xr:DOCUMENT_TOTALS/xr:Amount_due_for_payment, ' ', xr:Invoice_currency_code)"/></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
