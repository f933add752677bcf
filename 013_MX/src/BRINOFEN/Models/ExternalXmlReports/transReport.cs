namespace MX.Models.ExternalXmlReports
{
    using System.Xml.Serialization;
    using System.IO;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class transReport
    {

        private transReportReportHeader reportHeaderField;

        private transReportCurrency[] currencySummeryField;

        private transReportSolek[] reportSolekimField;
        public static transReport Create(byte[] byteArray)
        {
            transReport transReport = null;
            try
            {
                //Deserialize XML File data.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(transReport));
                using (MemoryStream stream = new MemoryStream(byteArray))
                {
                    transReport = (transReport)xmlSerializer.Deserialize(stream);
                }
            }
            catch { }
            return transReport;
        }

        public transReportReportHeader reportHeader
        {
            get
            {
                return this.reportHeaderField;
            }
            set
            {
                this.reportHeaderField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("currency", IsNullable = false)]
        public transReportCurrency[] currencySummery
        {
            get
            {
                return this.currencySummeryField;
            }
            set
            {
                this.currencySummeryField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("solek", IsNullable = false)]
        public transReportSolek[] reportSolekim
        {
            get
            {
                return this.reportSolekimField;
            }
            set
            {
                this.reportSolekimField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class transReportReportHeader
    {

        private string retailerNameField = "";

        private string retailerIDField;

        private string dateField = "";

        private string timeField = "";

        private transReportReportHeaderSolek[] agreementsSolekimField;

        private string ppCodeField = "";

        private string fileNumField = "";

        private bool fileNumFieldSpecified;

        private int aurthorizationField;

        private bool aurthorizationFieldSpecified;

        public string retailerName
        {
            get
            {
                return this.retailerNameField;
            }
            set
            {
                this.retailerNameField = value;
            }
        }

        public string retailerID
        {
            get
            {
                return this.retailerIDField;
            }
            set
            {
                this.retailerIDField = value;
            }
        }

        public string date
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
            }
        }

        public string time
        {
            get
            {
                return this.timeField;
            }
            set
            {
                this.timeField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("solek", IsNullable = false)]
        public transReportReportHeaderSolek[] agreementsSolekim
        {
            get
            {
                return this.agreementsSolekimField;
            }
            set
            {
                this.agreementsSolekimField = value;
            }
        }

        public string ppCode
        {
            get
            {
                return this.ppCodeField;
            }
            set
            {
                this.ppCodeField = value;
            }
        }

        public string fileNum
        {
            get
            {
                return this.fileNumField;
            }
            set
            {
                this.fileNumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileNumSpecified
        {
            get
            {
                return this.fileNumFieldSpecified;
            }
            set
            {
                this.fileNumFieldSpecified = value;
            }
        }

        public int aurthorization
        {
            get
            {
                return this.aurthorizationField;
            }
            set
            {
                this.aurthorizationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool aurthorizationSpecified
        {
            get
            {
                return this.aurthorizationFieldSpecified;
            }
            set
            {
                this.aurthorizationFieldSpecified = value;
            }
        }
    }

}

namespace MX.Models.ExternalXmlReports
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using CommonInfra;


    /// <summary>
    /// A class used to deserialize the ApgSettlementReport.
    /// </summary>
    [XmlRoot("UGPRESPONSE")]
    public class ApgSettlementReport : Xml2Class<ApgSettlementReport>
    {

        public string FUNCTION_TYPE;

        public string COMMAND;

        public string ACCOUNT;

        public string CTROUTD;

        public string PROCESSOR_ID;

        public string RESULT;
        public string RESULT_CODE;
        public string SITE;
        public string TERM;
        public string TERMID;
        public string CURRENCY_CODE;
        public string TRANS_ID;
        public string SCH_REQUEST_ID;

        [XmlElement("SETTLED_TERMS")]
        public SettledTerminallist SettledTerminals;
        public string PROCESSOR_NAME;


        public static string fixShvaReport(string settlement_report, out string[] ShvaReports)
        {
            string output = "";
            string tagStart = "<REPORT>";
            string tagEnd = "</REPORT>";
            String[] splitArray = settlement_report.Split(new string[] { tagEnd }, StringSplitOptions.None);
            if (splitArray.Length > 1)
            {
                string[] shvaReports = new string[splitArray.Length - 1];//we have spare array slot
                int indexStart = 0;
                int reportCount = 0;
                foreach (string settlementTerminal in splitArray)
                {
                    indexStart = settlementTerminal.IndexOf(tagStart);
                    if (indexStart > 0)
                    {
                        output += settlementTerminal.Substring(0, indexStart + tagStart.Length) + tagEnd;
                        shvaReports[reportCount] = settlementTerminal.Substring(indexStart + tagStart.Length, settlementTerminal.Length - indexStart - tagStart.Length - 1);

                        int endOfSevaReport = shvaReports[reportCount].IndexOf("</transReport>");
                        if (endOfSevaReport > 0)
                            shvaReports[reportCount] = shvaReports[reportCount].Substring(0, endOfSevaReport + 14);
                    }
                    else
                        output += settlementTerminal;

                    reportCount++;
                }
                ShvaReports = shvaReports;
            }
            else
            {
                ShvaReports = new string[] { };
                output = settlement_report;
            }

            return output;
        }

    }

    #region Main settlement list

    [XmlRoot("SETTLED_TERMS")]
    public class SettledTerminallist
    {
        [XmlElement("SETTLED_TERM")]
        public List<SettledTerminal> settlementTermList;
    }
    #endregion
    #region Base Item class for settlement list
    [XmlRoot("SETTLED_TERM")]
    public class SettledTerminal
    {
        [XmlElement("REPORT")]
        public String REPORT;
        public String ShvaXmlReport;
        [XmlElement("PROCESSOR_TERM_ID")]
        public String PROCESSOR_TERM_ID;
        [XmlElement("FILE_NUM")]
        public String FILE_NUM;
        [XmlElement("REF_NUMBER")]
        public String REF_NUMBER;
        [XmlElement("TRANSMISSION_DATETIME")]
        public String TRANSMISSION_DATETIME;
        [XmlElement("ISSUERS")]
        public AcquireList Acquires;
    }
    #endregion

    #region acquire list
    [XmlRoot("ISSUER")]
    public class AcquireSum
    {
        [XmlElement("ISSUER_NAME")]
        public String Acquire_Name;
        [XmlElement("ISSUER_NUM")]
        public String Acquire_ID;
        [XmlElement("DEBIT")]
        public CurrencyList DEBIT;
        [XmlElement("CREDIT")]
        public CurrencyList CREDIT;
    }

    [XmlRoot("ISSUERS")]
    public class AcquireList
    {
        [XmlElement("ISSUER")]
        public List<AcquireSum> acquiresList;
    }
    #endregion
    #region Currency list summery of acquire
    [XmlRoot("CURRENCY")]
    public class CurrencySum
    {
        public String CURRENCY_CODE;
        public String TOTAL_AMOUNT;
        public String ITEM_COUNT;
    }

    [XmlRoot("CURRENCIES")]
    public class CurrencyList
    {
        [XmlElement("CURRENCY")]
        public List<CurrencySum> currencyList;
    }
    #endregion

}
