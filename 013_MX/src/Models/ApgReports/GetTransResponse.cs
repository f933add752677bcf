/*
 * Maps the XML reply whose root element is UGPRESPONSE onto plain objects for XmlSerializer. Each
 * public string field takes its text from the child element with the same name. SEARCH_FIELDS
 * becomes a search_fields object, and RECORDS holds the returned rows as a list of record objects.
 * GetTransResponse passes itself as the type argument of Xml2Class, and all values, counts and
 * amounts included, stay as text.
 */
using System.Collections.Generic;
using CommonInfra;
using System.Xml.Serialization;
namespace MX.Models.ApgReports
{
    [XmlRoot(ElementName="UGPRESPONSE" )]
  public class GetTransResponse: Xml2Class <GetTransResponse>
  {
     public string FUNCTION_TYPE;
     public string   COMMAND;
     public string    ACCOUNT;
     public string    CTROUTD;
     /// <summary>
     /// Counts arrive as text like everything else; nothing in these classes parses them or checks
     /// them against the RECORD list.
     /// </summary>
     public string    MAX_NUM_RECORDS_RETURNED;
     public string    RESULT;
     public string    RESULT_CODE;
     public string    SITE;
     public string    STAN;
     public string    TERM;
     public string    TRANS_DATETIME;
     public search_fields    SEARCH_FIELDS;
     public string    CURRENCY_CODE;
     public string    NUM_RECORDS_FOUND;

     /// <summary>
     /// If the reply has no RECORDS element this field stays null, so check it before reading
     /// RECORD.
     /// </summary>
     [XmlElement("RECORDS" )]
     public records RECORDS;
     public string    TRANS_ID;
  }

    [XmlRoot(ElementName="RECORDS")]
    public class records
    {
      /// <summary>
      /// With no array wrapper, each RECORD child directly under RECORDS becomes one list entry, in
      /// document order.
      /// </summary>
      [XmlElement(ElementName="RECORD")]
      public List<record> RECORD;
    }

    [XmlRoot(ElementName="RECORD")]
    public class record
    {
       public string ACCT_NUM;
       public string INVOICE;
       public string PAYMENT_TYPE;
       public string COMMAND;
       public string TRANS_AMOUNT;
       public string TRANS_DATETIME;
       public string PAYMENT_MEDIA;
       public string PROCESSOR_ID;
       public string AUTH_CODE;
       public string CURRENCY_CODE;
       public string STATUS_CODE;
       public string INSTALLMENT_COUNT;
       public string TRANS_ID;
       public string SETTLEMENT_STATUS;
       public string ABS_TRAN_TYPE;
       public string PAYMENT_FIRST_AMT;
       public string PAYMENT_NOT_FIRST_AMT;
       public string SITE;
       public string TERM;
       public string EMV_TAGS;
       public string CREDIT_TERMS;
       public string MERCHID;
       public string ACQ_AUTH_RESULT;
       public string ISSUER_AUTH_RESULT;
       public string CREDIT_PLAN_NBR;
       public string PROCESSOR_ACQUIRER_ID;
       public string CARD_BRAND;
       public string PROCESSOR_ISSUER;
       public string PRV_DATA_S_40;


    }

    [XmlRoot(ElementName="SEARCH_FIELDS")]
    public class search_fields
    {

       /// <summary>
       /// The filters are held as text and matched to elements by field name, just like the
       /// response fields.
       /// </summary>
       public string START_DATETIME;
       public string END_DATETIME;
       public string PROCESSOR_TRANS_ID;
       public string ORIG_TRANS_ID;

    }
}
