/*
 * Builds the request models for terminal-interaction commands: card swipe, loyalty capture,
 * signature capture and approval, manual PAN entry, customer details, survey, and custom HTML or
 * image screens. Each nested command class derives from Device and, in its constructor, fills the
 * inherited RequestModel with a command-specific model. Numbers are turned into text and the
 * training flag into "1" or "0". Each command has int and string SessionId overloads, and sending
 * goes through the SendCommand inherited from MxCommands. SendCancel interrupts the terminal by
 * sending a General.CANCEL when Gateway.AllowCancelInOperation permits it.
 */
using MX.Models;
using MX.Infra;
using MX.Models.CommandsStruct;

namespace MX.Commands
{
    /// <summary>
    /// This class is a sub class of MxCommands
    /// this class group of comands related the terminal device.    
    /// </summary>
    public abstract class Device : MxCommands
    {
        /// <summary>
        /// sends cancel to the device
        /// </summary>
        public void SendCancel()
        {

            // The flag is cleared first so it reflects only this call; it ends true only when the
            // cancel was not sent because Gateway.AllowCancelInOperation is false.
            IsCancelDismised = false;
            if (Gateway.AllowCancelInOperation)
            {

                // The cancel always goes out with session id 0 and training mode off, whatever the
                // running command used, and its Response is discarded, so the caller cannot tell
                // whether the terminal accepted it.
                General.CANCEL Cmd = new General.CANCEL();
                Cmd.SendCommand();

            }
            else
                IsCancelDismised = true;
        }
        #region -- Classes --


        /// <summary>
        /// This class Sends CARD_DATA command to the device
        /// the CARD_DATA command collect track data from magnetic card reader on the terminal device
        /// </summary>
        public class CARD_DATA : Device
        {
            /// <summary>
            /// Minimal overload with no display text. With two arguments the string is MANUAL,
            /// whereas in the next overload the first string is display text, so CARD_DATA(30, "1")
            /// and CARD_DATA(30, "Swipe", "1") both put "1" into MANUAL.
            /// </summary>
            public CARD_DATA(int Timeout, string Manual, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CARD_DATA() { MANUAL = Manual, TIMEOUT = Timeout.ToString() };
                // With the default SessionId of 0 the request carries the session id "0".
                this.RequestModel.SESSION_ID = SessionId.ToString();
                // Training mode is sent as the text "1" or "0", the same encoding REQUIRE_CVV uses
                // further down.
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public CARD_DATA(int Timeout, string DisplayText, string Manual, int SessionId = 0, bool IsTrainingMode = false)
            {
                // The display text is Base64-encoded before it is stored, so the model holds the
                // encoded form rather than the raw prompt.
                this.RequestModel = new MX.Models.CommandsStruct.CARD_DATA() { DISPLAY_TEXT = Base64.Encode(DisplayText), MANUAL = Manual, TIMEOUT = Timeout.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            
            /// <summary>
            /// String session-id variant; SessionId has no default here, so this overload is chosen
            /// only when a string is passed fourth, e.g. CARD_DATA(30, "Swipe", "1", "abc").
            /// </summary>
            public CARD_DATA(int Timeout, string DisplayText, string Manual, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CARD_DATA() { DISPLAY_TEXT = Base64.Encode(DisplayText), MANUAL = Manual, TIMEOUT = Timeout.ToString() };
                // Calling ToString on a string returns the same text, so SessionId must be
                // non-null or this line throws NullReferenceException.
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// Requests loyalty capture; METHOD and DISPLAY_TEXT are filled only by the overloads that
        /// take them.
        /// </summary>
        public class CAPTURE_LOYALTY : Device
        {
            public CAPTURE_LOYALTY(int Timeout, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CAPTURE_LOYALTY() { TIMEOUT = Timeout.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// Overload resolution note: CAPTURE_LOYALTY(30, "M", "X") binds to the
            /// string-SessionId overload below, not this one, because C# prefers the candidate that
            /// needs no default arguments; "X" then becomes the session id and no display text is
            /// sent. Name the DisplayText argument or also pass an int SessionId to reach this
            /// overload.
            /// </summary>
            public CAPTURE_LOYALTY(int Timeout, string Method, string DisplayText = null, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CAPTURE_LOYALTY() { TIMEOUT = Timeout.ToString(), METHOD = Method, DISPLAY_TEXT = Base64.Encode(DisplayText) };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public CAPTURE_LOYALTY(int Timeout, string Method, string SessionId, bool IsTrainingMode = false)
            {
                // This variant sets no DISPLAY_TEXT, so it stays at the model's default.
                this.RequestModel = new MX.Models.CommandsStruct.CAPTURE_LOYALTY() { TIMEOUT = Timeout.ToString(), METHOD = Method };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// This class Sends SIGNATURE command to the device
        /// the SIGNATURE command ask the customer to sign on the terminal display
        /// </summary>
        public class SIGNATURE : Device
        {
            /// <summary>
            /// Without a transaction id the request carries only the timeout and the encoded
            /// prompt; TRANS_ID is left unset.
            /// </summary>
            public SIGNATURE(int Timeout, string DisplayText, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.SIGNATURE() { TIMEOUT = Timeout.ToString(), DISPLAY_TEXT = Base64.Encode(DisplayText) };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// SIGNATURE(30, "Sign", "T1") lands here because the third argument is a string, which
            /// the int-session overload above cannot accept.
            /// </summary>
            public SIGNATURE(int Timeout, string DisplayText, string TransactionID, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.SIGNATURE() { TIMEOUT = Timeout.ToString(), DISPLAY_TEXT = Base64.Encode(DisplayText), TRANS_ID = TransactionID };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public SIGNATURE(int Timeout, string DisplayText, string TransactionID, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.SIGNATURE() { TIMEOUT = Timeout.ToString(), DISPLAY_TEXT = Base64.Encode(DisplayText), TRANS_ID = TransactionID };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// This class Sends PAN_CAPTURE command to the device
        /// the PAN_CAPTURE command collect only the PAN number from manual entry  on the terminal device
        /// </summary>
        public class PAN_CAPTURE : Device
        {
            /// <summary>
            /// This overload does not set REQUIRE_CVV, so it keeps the model's default; use a bool
            /// overload to send an explicit "1" or "0".
            /// </summary>
            public PAN_CAPTURE(int Timeout, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.PAN_CAPTURE() { TIMEOUT = Timeout.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public PAN_CAPTURE(int Timeout, bool IsRequiredCVV, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.PAN_CAPTURE() { TIMEOUT = Timeout.ToString(), REQUIRE_CVV = IsRequiredCVV ? "1" : "0" };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
            public PAN_CAPTURE(int Timeout, bool IsRequiredCVV,  string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.PAN_CAPTURE() { TIMEOUT = Timeout.ToString(), REQUIRE_CVV = IsRequiredCVV ? "1" : "0" };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
        
        /// <summary>
        /// This class Sends CUSTOMER_ID command to the device
        /// the CUSTOMER_ID command collect customer details from  the device
        /// if the display text is null - the command ask for : Phone No. , e-mail and - receipt language
        /// if the display text is not null - the command ask for customer details from the device
        /// </summary>
        public class CUSTOMER_ID : Device
        {
            public CUSTOMER_ID(int Timeout, string DisplayText, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CUSTOMER_ID() { TIMEOUT = Timeout.ToString(), DISPLAY_TEXT = Base64.Encode(DisplayText) };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public CUSTOMER_ID(int Timeout, string DisplayText, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CUSTOMER_ID() { TIMEOUT = Timeout.ToString(), DISPLAY_TEXT = Base64.Encode(DisplayText) };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
        
        /// <summary>
        /// This class Sends SURVEY command to the device
        /// </summary>
        public class SURVEY : Device
        {
            /// <summary>
            /// Only a timeout and the session fields are sent; neither overload supplies any
            /// question text.
            /// </summary>
            public SURVEY(int Timeout, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.SURVEY() { TIMEOUT = Timeout.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public SURVEY(int Timeout, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.SURVEY() { TIMEOUT = Timeout.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        /// <summary>
        /// This class Sends CUSTOM_DISPLAY command to the device
        /// the CUSTOM_DISPLAY command enable to send HTML to display in device
        /// </summary>
        public class CUSTOM_DSP : Device
        {
            /// <summary>
            /// HtmlText is sent as a whole page, Base64-encoded as given; no wrapping is applied,
            /// unlike the string[] overload.
            /// </summary>
            public CUSTOM_DSP(string HtmlText, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CUSTOM_DISPLAY() { PAGE_HTML = Base64.Encode(HtmlText) };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public CUSTOM_DSP(string HtmlText,string SessionId , bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CUSTOM_DISPLAY() { PAGE_HTML = Base64.Encode(HtmlText) };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// Plain lines are wrapped into a fixed page by mergeHtml before encoding; this form
            /// has no string-SessionId counterpart.
            /// </summary>
            public CUSTOM_DSP(string[] Lines, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CUSTOM_DISPLAY() { PAGE_HTML = Base64.Encode(mergeHtml(Lines)) };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            /// <summary>
            /// Joins the lines with a break after each, so {"Hello", "World"} gives "Hello&lt;br
            /// /&gt;World&lt;br /&gt;", and inserts the result into a fixed page template.
            /// </summary>
            private string mergeHtml(string[] Lines)
            {
                string strLines = "";
                // A null array, like an empty one, yields an empty text block rather than an
                // exception.
                if (Lines != null)
                {
                    // Lines are not HTML-escaped, so any markup inside a line becomes part of the
                    // page.
                    foreach (string strLine in Lines)
                        strLines = strLines + strLine + "<br />";
                }
                // The template opens two nested divs: the outer one gives a 500px blue background,
                // the inner one sets right-to-left direction and 35px white centered text.
                string strTxt = "<!DOCTYPE html>\r\n" +
                                "<html>\r\n" +
                                "<head>\r\n" +
                                "<meta charset = \"UTF-8\">\r\n" +
                                "</head>\r\n" +
                                "<body style = \"font-family: sans-serif; width: 100%; margin: 0; padding: 0;\">\r\n" +
                                "<div style = \"height: 500px; background-color: #0000FF;\">\r\n" +
                                "<div dir = \"rtl\" style = \"padding-top: 10px; font-size: 35px; font-weight: 300; color: #FFFFFF; text-align: center;\">\r\n";
                strTxt += strLines;
                strTxt += "</div>\r\n" +
                               "</body>\r\n" +
                               "</html>";

                return strTxt;
            }
        }

        /// <summary>
        /// This class Sends CUSTOM_IMAGE_DISPLAY command to the device
        /// the CUSTOM_IMAGE_DISPLAY command ask to send images to device display
        /// </summary>
        public class CUSTOM_IMAGE_DSP : Device
        {
            /// <summary>
            /// Frequancy defaults to 4 and is sent as text; the string-SessionId overload below has
            /// no such default and requires it.
            /// </summary>
            public CUSTOM_IMAGE_DSP(int Frequancy = 4, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CUSTOM_IMAGE_DISPLAY() { FREQUENCY = Frequancy.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public CUSTOM_IMAGE_DSP(int Frequancy , string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.CUSTOM_IMAGE_DISPLAY() { FREQUENCY = Frequancy.ToString() };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        public class ENHANCED_SIGNATURE : Device
        {
            public ENHANCED_SIGNATURE(MX.Models.CommandsStruct.ENHANCED_SIGNATURE EnhanceModelRequest, int Timeout, int SessionId = 0, bool IsTrainingMode = false)
            {
                // TIMEOUT is written onto the caller's own model object before it is stored, so
                // the caller's instance is changed; a null model throws NullReferenceException
                // here.
                EnhanceModelRequest.TIMEOUT = Timeout.ToString();
                RequestModel = EnhanceModelRequest;
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public ENHANCED_SIGNATURE(MX.Models.CommandsStruct.ENHANCED_SIGNATURE EnhanceModelRequest, int Timeout, string SessionId, bool IsTrainingMode = false)
            {
                EnhanceModelRequest.TIMEOUT = Timeout.ToString();
                RequestModel = EnhanceModelRequest;
                RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }

        public class APPROVE_SIGNATURE : Device
        {
            /// <summary>
            /// Carries only TRANS_ID plus the session fields; unlike the prompting commands it sets
            /// no TIMEOUT.
            /// </summary>
            public APPROVE_SIGNATURE(string TransactionId, int SessionId = 0, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.APPROVE_SIGNATURE() { TRANS_ID = TransactionId };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }

            public APPROVE_SIGNATURE(string TransactionId, string SessionId, bool IsTrainingMode = false)
            {
                this.RequestModel = new MX.Models.CommandsStruct.APPROVE_SIGNATURE() { TRANS_ID = TransactionId };
                this.RequestModel.SESSION_ID = SessionId.ToString();
                this.RequestModel.TRAINING_MODE = IsTrainingMode ? "1" : "0";
            }
        }
        #endregion
    }
}
