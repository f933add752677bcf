/*
 * Groups constant message names, status codes, language codes and receipt-printing prompt settings
 * in one internal class that has no behaviour of its own.
 */
using System.ComponentModel;

namespace MelveDex.Plugin.Nepting
{
	internal class Message
	{
		/// <summary>
		/// Each member carries a DescriptionAttribute that can be read through reflection. The
		/// numeric values 1, 3 and 4 match the string constants SUCCESS, ABORT and ERROR below.
		/// </summary>
		public enum GlobalStatus
		{
			[Description("Unknown status")]
			UNKNOWN = 0,
			[Description("Request was successful")]
			SUCCESS = 1,
			[Description("Request was refused")]
			REFUSED = 2,
			[Description("Request was aborted")]
			ABORTED = 3,
			[Description("An error occurred")]
			ERROR = 4
		}
		public const string POS_REQUEST = "PosRequest";
		public const string POS_RESPONSE = "PosResponse";
		public const string EFT_REQUEST = "EftRequest";
		public const string EFT_RESPONSE = "EftResponse";
		public const string MESSAGE_NAME = "MESSAGE_NAME";
		public const string LOGIN = "Login";
		public const string SOFT_UPDATE = "1";
		public const string NO_SOFT_UPDATE = "0";
		public const string CURRENCY_FRACTION = "2"; // Number of digit that will be inserted by the webservice.
		public const string TICKET_TYPE = "3";
		public const string POS_CAPABILITIES = "3111010000";
		public const string SUCCESS = "1";
		public const string ABORT = "3";
		public const string ERROR = "4";
		public const string ENGLISH = "en";
		public const string FRENCH = "fr";
		public const string GERMAN = "de";
		public const string SPANISH = "sp";
		public const string ITALIAN = "it";
		public const string PORTEGUESE = "pt";
		public const string DUTCH = "nl";
		public const string CARD = "Carte";
		public const string CHEQUE = "Cheque";
		public const string SCAN = "Scan";
		public const string CODE = "Code";
		public const string POS_QUESTION = "PosQuestion";
		public const string POS_MENU = "PosMenu";
		public const string POS_ENTRY = "PosEntry";
		public const string POS_DISPLAY = "PosDisplay";
		//For unknow status.
		public const string INTERNAL_ERROR = "ERROR";
		public const string INTERNALNEPTING_TIMEOUT = "TIMEOUT";
		//Receipt printing
		public const string INTERACTION_UI_IP = "127.0.0.1";
		public const int PORT = 5000;
		public const string CUSTOMER_PRINT = "Do you want to print customer receipt?";
		public const string MERCHANT_PRINT = "Do you want to print merchant receipt?";
		public const int PRINT_TIMEOUT = 30000; // 30 sec
		public const string CUSTOMER = "CUSTOMER";
		public const string MERCHANT = "MERCHANT";
		public const string EFT_MESSAGE = "Check Printing";
		public const string DEBIT = "Debit";
		public const string REVERSAL = "Reversal";
		public const string LASTTRANSACTION = "LastTransaction";
		public const string REFUND = "Refund";
	}
}
