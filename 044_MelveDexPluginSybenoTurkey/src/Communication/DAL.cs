/*
 * Drives a fiscal printer and payment terminal through the GMPSmartDLL and Json_GMPSmartDLL
 * wrappers, and declares some data classes used with them. DAL holds three pieces of shared state:
 * the interface handle chosen in the constructor, the open transaction handle and the ticket the
 * device returns. The usual order is StartTransaction, then SetTicketHeader, then PrepareItem and
 * SendItems, then GetPayment, then PrintTotals, and finally FinishTransaction, which always calls
 * Close. Each device return code goes through ResponseHandler.CheckForError. Ticket-changing calls
 * take Ticket by ref, so later steps read the latest copy.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class DAL
    {
        /// <summary>
        /// Opaque user data passed to FP3_Start along with its length on every transaction start.
        /// </summary>
        private readonly byte[] UserData = new byte[] { 0x74, 0x65, 0x73, 0x74, 0x64, 0x61, 0x74, 0x61 };
        /// <summary>
        /// Interface handle that every device call uses. The constructor sets it either by creating
        /// an interface or by reading the first existing handle.
        /// </summary>
        public uint CurrentInterface;
        /// <summary>
        /// Open transaction handle, where zero means no transaction is open. FP3_Start and
        /// FP3_MultipleCommand fill it by ref, and Close resets it to zero.
        /// </summary>
        public UInt64 TranHandle;
        /// <summary>
        /// Latest ticket state from the device. Void, Refund and FinishTransaction read its
        /// payments and counts, so it must be refreshed by the ref calls before they use it.
        /// </summary>
        public ST_TICKET Ticket;
        public byte[] uniqueID = new byte[24];
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// When the interface XML file is missing, creates an interface named by id. Otherwise id
        /// is ignored and the first of up to five existing handles is used. The library's ini and
        /// XML paths are set first, before any interface call.
        /// </summary>
        public DAL(string id, PluginLogger pluginLogger)
        {
            this._pluginLogger = pluginLogger;
            GMPSmartDLL.SetIniFilePath("C:\\MelveDex\\Sybeno\\");
            GMPSmartDLL.SetXmlFilePath("C:\\MelveDex\\Sybeno\\GMP.XML");
            if (!System.IO.File.Exists("C:\\MelveDex\\Sybeno\\GMP.XML"))
            {
                this._pluginLogger.Log(Domain.LoggingLevel.INFO, "GMP.XML file does not exist, will be created");
                this.CreateInterface(id);
                // A fresh setup keeps only the requested interface: any interface with the ID COM1
                // is removed unless COM1 was the ID just created.
                if (id != "COM1")
                    ResponseHandler.CheckForError(GMPSmartDLL.FP3_RemoveInterfaceByID("COM1"), this._pluginLogger);
            }
            else
            {
                this._pluginLogger.Log(Domain.LoggingLevel.INFO, "GMP.XML exists, getting interface");
                uint[] pnInterfaceHandleListBuffer = new uint[5];
                uint num = GMPSmartDLL.FP3_GetInterfaceHandleList(pnInterfaceHandleListBuffer, (uint)pnInterfaceHandleListBuffer.Length);
                this._pluginLogger.Log(Domain.LoggingLevel.INFO, "InterfaceCount: " + num.ToString());
                // The buffer starts zeroed, so if the library writes no handles, CurrentInterface
                // becomes 0.
                this.CurrentInterface = pnInterfaceHandleListBuffer[0];
            }
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "InterfaceHandle: " + this.CurrentInterface.ToString());
            this.uniqueID = new byte[24];
        }

        /// <summary>
        /// Allocates arrays sized to the requested counts, lets the device fill tax rates and then
        /// departments, and passes both to ResponseHandler.ProcessProperties for the returned
        /// string.
        /// </summary>
        public string GetProperties(int nrRequestedDepartment, int nrRequestedTax)
        {
            int returnDepartment = 0;
            int returnTax = 0;
            ST_DEPARTMENT[] stDepartment = new ST_DEPARTMENT[nrRequestedDepartment];
            ST_TAX_RATE[] stTax = new ST_TAX_RATE[nrRequestedTax];
            for (int i = 0; i < stDepartment.Length; i++)
            {
                stDepartment[i] = new ST_DEPARTMENT();
                if (i < nrRequestedTax)
                    stTax[i] = new ST_TAX_RATE();
            }
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_GetTaxRates(this.CurrentInterface, ref returnDepartment, ref returnTax, ref stTax, nrRequestedTax), this._pluginLogger);
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_GetDepartments(this.CurrentInterface, ref returnDepartment, ref returnTax, ref stDepartment, nrRequestedDepartment), this._pluginLogger);
            return ResponseHandler.ProcessProperties(stDepartment, stTax);
        }

        /// <summary>
        /// Parses the JSON value into department structs and writes them to the device under the
        /// given password. The department count is truncated to a byte.
        /// </summary>
        public void SetProperties(string value, int nrDeptRequested, string password)
        {
            ST_DEPARTMENT[] departmentFromJson = RequestHandler.SetDepartmentProperties(value);
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_SetDepartments(this.CurrentInterface, ref departmentFromJson, (byte)nrDeptRequested, password), this._pluginLogger);
        }

        /// <summary>
        /// Starts a new transaction with a fresh 24-byte unique ID and an empty ticket. FP3_Start
        /// must run first, because FP3_OptionFlags needs the TranHandle it returns.
        /// </summary>
        public void StartTransaction()
        {
            UInt64 flags = 0;
            this.uniqueID = new byte[24];
            this.Ticket = new ST_TICKET();
            try
            {
                this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Starting transaction request sent to terminal");
                ResponseHandler.CheckForError(GMPSmartDLL.FP3_Start(this.CurrentInterface, ref TranHandle, 0, this.uniqueID, 24, null, 0, this.UserData, UserData.Length, 10000), this._pluginLogger);
                this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Setting option flags request sent to terminal");
                ResponseHandler.CheckForError(GMPSmartDLL.FP3_OptionFlags(this.CurrentInterface, TranHandle, ref flags, 7UL, 0UL, 10000), this._pluginLogger);
            }
            catch (Domain.EFT.EFTException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Domain.EngineException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sends the details as part of the open transaction and updates Ticket with the device's
        /// result.
        /// </summary>
        public void SendCreditNote(ST_Gider_Pusulasi details)
        {
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_SendGiderPusulasi(this.CurrentInterface, this.TranHandle, ref details, ref this.Ticket, 10000), this._pluginLogger);
        }

        public void SetOnlineInvoice(ST_ONLINE_INVIOCE_INFO info)
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Setting online invoice info");
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_SetOnlineInvoice(this.CurrentInterface, this.TranHandle, ref info, ref this.Ticket, 10000), this._pluginLogger);
        }

        public void SetTicketHeader(TTicketType type)
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Setting ticket header " + type.ToString() + " request sent to terminal");
            ResponseHandler.CheckForError(GMPSmartDLL.FP3_TicketHeader(this.CurrentInterface, this.TranHandle, type, 10000), this._pluginLogger);
        }

        /// <summary>
        /// Prints the fiscal closing only when a transaction is open and it has at least one item
        /// or payment. The finally block calls Close in every case, including the early return.
        /// </summary>
        public void FinishTransaction()
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Finishing transaction");
            try
            {
                if (this.TranHandle == 0 || (this.Ticket.numberOfItemsInThis <= 0 && this.Ticket.totalNumberOfPayments <= 0))
                    return;
                this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Print MF request sent to terminal");
                ResponseHandler.CheckForError(GMPSmartDLL.FP3_PrintMF(this.CurrentInterface, this.TranHandle, 10000), this._pluginLogger);
            }
            catch (Domain.EFT.EFTException ex)
            {
                // An UnableToProcessRequest error is swallowed so that closing can still go ahead.
                // Every other device error is rethrown.
                if (ex.ErrorCode != Domain.EFT.EFTException.EFTErrorCode.UnableToProcessRequest)
                    throw ex;
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Does nothing when no transaction is open. After a successful close it clears both
        /// TranHandle and Ticket, and Void depends on that to route to Refund.
        /// </summary>
        public void Close()
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Close request sent to terminal");
            if (this.TranHandle == 0 || this.Ticket == null)
                return;
            ResponseHandler.CheckForError(GMPSmartDLL.FP3_Close(this.CurrentInterface, this.TranHandle, 10000), this._pluginLogger);
            this.TranHandle = 0;
            this.Ticket = (ST_TICKET)null;
        }

        /// <summary>
        /// Runs the payment inside the open transaction, then builds the response from the updated
        /// ticket and marks it as a Purchase.
        /// </summary>
        private TransactionResponse Purchase(ST_PAYMENT_REQUEST req, string transactionId, TenderType tenderType)
        {
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_Payment(this.CurrentInterface, this.TranHandle, ref req, ref this.Ticket, 100000), this._pluginLogger);
            TransactionResponse transactionResponse = ResponseHandler.ProcessTicket(this.Ticket, transactionId, tenderType, this._pluginLogger);
            transactionResponse.TransactionType = TransactionType.Purchase;
            return transactionResponse;
        }

        /// <summary>
        /// Cash reverses a payment inside the open transaction and reports the ticket's first
        /// payment as a CreditNote. Any other tender uses a banking refund that needs no
        /// transaction handle and is reported as a Refund.
        /// </summary>
        private TransactionResponse Refund(ST_PAYMENT_REQUEST req, string transactionId, TenderType tenderType)
        {
            ST_PAYMENT_RESPONSE stPaymentResponse = new ST_PAYMENT_RESPONSE();
            if (tenderType == TenderType.Cash)
            {
                ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_ReversePayment(this.CurrentInterface, this.TranHandle, ref req, 1, ref this.Ticket, 100000), this._pluginLogger);
                return ResponseHandler.ProcessPayment(this.Ticket.stPayment[0], transactionId, TransactionType.CreditNote, tenderType);
            }
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_FunctionBankingRefundExt(this.CurrentInterface, ref req, ref stPaymentResponse, 100000), this._pluginLogger);
            return ResponseHandler.ProcessPayment(stPaymentResponse, transactionId, TransactionType.Refund, tenderType);
        }

        /// <summary>
        /// With no open transaction the void becomes a Refund. Otherwise the ticket is refreshed
        /// and the payment whose bank STAN matches req.stanNo is voided by its index.
        /// </summary>
        private TransactionResponse Void(ST_PAYMENT_REQUEST req, string transactionId, TenderType tenderType)
        {
            if (this.TranHandle == 0 && this.Ticket == null)
                return this.Refund(req, transactionId, tenderType);
            int paymentIndex = -1;
            this.GetTransaction(transactionId);
            for (int index = 0; index < this.Ticket.totalNumberOfPayments; ++index)
            {
                // Payments without a bank part give a null STAN, and HasValue then rules them out.
                uint? stan = this.Ticket.stPayment[index].stBankPayment?.stan;
                if (stan.GetValueOrDefault() == req.stanNo & stan.HasValue)
                {
                    paymentIndex = index;
                    break;
                }
            }
            // No matching payment gives TransactionNotFound, naming the original EFT transaction
            // ID parameter.
            if (paymentIndex < 0)
            {
                this._pluginLogger.Log(Domain.LoggingLevel.ERROR, "Payment with EFTTransaction = " + req.stanNo.ToString() + " not found");
                throw new Domain.EFT.EFTArgumentException(Domain.EFT.EFTException.EFTErrorCode.TransactionNotFound, Domain.EFT.ParamName.OriginalEFTTransactionId, "Payment with EFTTransaction = " + req.stanNo.ToString() + " not found");
            }
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_VoidPayment(this.CurrentInterface, this.TranHandle, (ushort)paymentIndex, ref this.Ticket, 10000), this._pluginLogger);
            return ResponseHandler.ProcessPayment(this.Ticket.stPayment[paymentIndex], transactionId, TransactionType.Void, tenderType);
        }

        /// <summary>
        /// Builds the device payment request, then dispatches on the transaction type. The request
        /// must be the matching subclass: PurchaseRequest, RefundRequest or VoidRequest. Any other
        /// type returns null.
        /// </summary>
        public TransactionResponse GetPayment(BaseRequest request, TransactionType transType, string terminalId)
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Get Payment request sent to terminal");
            ST_PAYMENT_REQUEST req = RequestHandler.GetPayment(request, transType, terminalId);
            switch (transType)
            {
                case TransactionType.Purchase:
                    PurchaseRequest purchaseRequest = request as PurchaseRequest;
                    // A voucher tender sets payment subtype 2, and every other tender sets 0.
                    req.subtypeOfPayment = purchaseRequest.TenderType == TenderType.Voucher ? 2U : 0U;
                    return this.Purchase(req, request.TransactionId, purchaseRequest.TenderType);
                case TransactionType.Refund:
                    TenderType tenderType = (request as RefundRequest).TenderType;
                    return this.Refund(req, request.TransactionId, tenderType);
                case TransactionType.Void:
                    VoidRequest voidRequest = request as VoidRequest;
                    return this.Void(req, request.TransactionId, voidRequest.TenderType);
                default:
                    return (TransactionResponse)null;
            }
        }

        /// <summary>
        /// Reloads Ticket from the device for the open transaction and converts it with an unknown
        /// tender type. Void calls this before it searches the payments.
        /// </summary>
        public TransactionResponse GetTransaction(string transactionId)
        {
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_GetTicket(this.CurrentInterface, this.TranHandle, ref this.Ticket, 10000), this._pluginLogger);
            return ResponseHandler.ProcessTicket(this.Ticket, transactionId, TenderType.Unknown, this._pluginLogger);
        }

        /// <summary>
        /// Only when all three numbers are given does the report narrow to the single Z and F
        /// number and carry the supervisor password. Otherwise default parameters are sent.
        /// Convert.ToUInt32 throws on non-numeric text.
        /// </summary>
        public void Reprint(string ekuNo = "", string fNo = "", string zNo = "", string password = "")
        {
            ST_FUNCTION_PARAMETERS stFunctionParameters = new ST_FUNCTION_PARAMETERS();
            if (!string.IsNullOrEmpty(ekuNo) && !string.IsNullOrEmpty(fNo) && !string.IsNullOrEmpty(zNo))
            {
                stFunctionParameters.EKUNo = Convert.ToUInt32(ekuNo);
                stFunctionParameters.start.ZNo = Convert.ToUInt32(zNo);
                stFunctionParameters.finish.ZNo = Convert.ToUInt32(zNo);
                stFunctionParameters.start.FNo = Convert.ToUInt32(fNo);
                stFunctionParameters.finish.FNo = Convert.ToUInt32(fNo);
                stFunctionParameters.Password.supervisor = password;
            }
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_FunctionReports(this.CurrentInterface, 19, ref stFunctionParameters, 120000), this._pluginLogger);
        }

        /// <summary>
        /// Same report call as the other overload, with a different function number and default
        /// parameters.
        /// </summary>
        public void Reprint()
        {
            ST_FUNCTION_PARAMETERS stFunctionParameters = new ST_FUNCTION_PARAMETERS();
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_FunctionReports(this.CurrentInterface, 20, ref stFunctionParameters, 120000), this._pluginLogger);
        }

        /// <summary>
        /// Prints totals and payments, then the pre-closing section. This runs before
        /// FinishTransaction prints the fiscal closing.
        /// </summary>
        public void PrintTotals()
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Print totals and payments request sent to terminal");
            ResponseHandler.CheckForError(GMPSmartDLL.FP3_PrintTotalsAndPayments(this.CurrentInterface, this.TranHandle, 10000), this._pluginLogger);
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "Print before MF request sent to terminal");
            ResponseHandler.CheckForError(GMPSmartDLL.FP3_PrintBeforeMF(this.CurrentInterface, this.TranHandle, 10000), this._pluginLogger);
        }

        /// <summary>
        /// Prints one user message inside the open transaction. The QR argument picks one of two
        /// flag bits, and two other bits are always added.
        /// </summary>
        public void PrintMessage(string message, bool QR = false)
        {
            ST_USER_MESSAGE[] stUserMessage = new ST_USER_MESSAGE[1];
            UInt64 flag = 0;
            if (QR)
            {
                flag |= 2048;
            }
            else
            {
                flag |= 1048576;
            }
            flag |= 2;
            flag |= 16;
            stUserMessage[0] = new ST_USER_MESSAGE()
            {
                message = message,
                flag = Convert.ToUInt32(flag),
                len = (ushort)message.Length
            };
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_PrintUserMessage_Ex(this.CurrentInterface, this.TranHandle, ref stUserMessage, 1, ref this.Ticket, 10000), this._pluginLogger);
        }

        public Domain.EFT.Receipt ZReport(string password)
        {
            return this.Report(password, Domain.EFT.ReceiptType.ZReport);
        }

        public Domain.EFT.Receipt XReport(string password)
        {
            return this.Report(password, Domain.EFT.ReceiptType.XReport);
        }

        /// <summary>
        /// A Z report uses function 2 and an X report uses 3, both under the supervisor password.
        /// The returned Receipt carries only the type.
        /// </summary>
        private Domain.EFT.Receipt Report(string password, Domain.EFT.ReceiptType type)
        {
            ST_FUNCTION_PARAMETERS stFunctionParameters = new ST_FUNCTION_PARAMETERS();
            stFunctionParameters.Password.supervisor = password;
            int functionId = type == Domain.EFT.ReceiptType.ZReport ? 2 : 3;
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_FunctionReports(this.CurrentInterface, functionId, ref stFunctionParameters, 120000), this._pluginLogger);
            return new Domain.EFT.Receipt(type);
        }

        /// <summary>
        /// Runs on a worker thread. It makes sure the stored port matches comPort, then starts
        /// pairing and stamps it with the local date and time.
        /// </summary>
        public async Task Pair(string comPort)
        {
            await Task.Run((System.Action)(() =>
            {
                // The port is rewritten only when the stored port name is not already the requested
                // one in its prefixed form, so pairing on the same port leaves GMP.XML unchanged.
                if (this.GetCurrentCOMPort() != "\\\\.\\" + comPort)
                    this.UpdateCOMPort(comPort);
                ST_GMP_PAIR stGmpPair = new ST_GMP_PAIR();
                ST_GMP_PAIR_RESP stGmpPairResp = new ST_GMP_PAIR_RESP();
                // Two-digit day, month and year separated by dots, with the time in 24-hour form.
                stGmpPair.szProcDate = DateTime.Now.ToString("dd.MM.yy");
                stGmpPair.szProcTime = DateTime.Now.ToString("HH:mm:ss");
                uint num = Json_GMPSmartDLL.FP3_StartPairingInit(this.CurrentInterface, ref stGmpPair, ref stGmpPairResp, 10000);
                if (!ResponseHandler.IsError(num))
                    return;
                string errorText = ResponseHandler.GetErrorText(num);
                // Any pairing error becomes a DeviceIsBusy exception carrying the trimmed device
                // error text.
                throw new Domain.ExternalAccessoryManagement.EAException(Domain.ExternalAccessoryManagement.EAException.EAErrorCode.DeviceIsBusy, errorText.Trim());
            }));
        }

        /// <summary>
        /// Returns true only when the echo call returns 0. Errors are not sent to CheckForError, so
        /// this never throws on a device error code.
        /// </summary>
        public bool Ping()
        {
            ST_ECHO stEcho = new ST_ECHO();
            return Json_GMPSmartDLL.FP3_Echo(this.CurrentInterface, ref stEcho, 10000) == 0U;
        }

        public bool IsPaired()
        {
            return GMPSmartDLL.FP3_IsGmpPairingDone(this.CurrentInterface) != 0U;
        }

        /// <summary>
        /// Sends a buffer of items built by PrepareItem as one multiple command. TranHandle is
        /// passed by ref, so this call can set it.
        /// </summary>
        public void SendItems(byte[] buffer, ushort bufferLen)
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "MultipleCommand (ItemSale) request sent to terminal");
            ST_MULTIPLE_RETURN_CODE[] returnCodes = new ST_MULTIPLE_RETURN_CODE[1024];
            ushort TotalExecuted = 512;
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_MultipleCommand(this.CurrentInterface, ref this.TranHandle, ref returnCodes, ref TotalExecuted, buffer, bufferLen, ref this.Ticket, 10000), this._pluginLogger);
            // Each executed command has its own return code, checked in order, so the first failed
            // item throws.
            for (int index = 0; index < TotalExecuted; ++index)
                ResponseHandler.CheckForError(returnCodes[index].retcode, this._pluginLogger);
            // Makes sure stPayment exists, with 24 empty slots, so that later code reading
            // payments by index does not meet a null array.
            if (this.Ticket.stPayment != null)
                return;
            this.Ticket.stPayment = new ST_PAYMENT[24];
        }

        /// <summary>
        /// Encodes one item and appends it to buffer at offset bufferLen, then advances bufferLen.
        /// For example, starting at 0 with a 40-byte encoding, bytes 0 to 39 are filled and
        /// bufferLen becomes 40. The buffer must have room, or Buffer.BlockCopy throws.
        /// </summary>
        public void PrepareItem(ST_ITEM item, ref byte[] buffer, ref int bufferLen)
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "prepare_ItemSale request sent to terminal");
            byte[] numArray = new byte[1024];
            int num = Json_GMPSmartDLL.prepare_ItemSale(numArray, numArray.Length, ref item);
            Buffer.BlockCopy((Array)numArray, 0, (Array)buffer, bufferLen, num);
            bufferLen += num;
        }

        /// <summary>
        /// Does nothing without an open transaction and ticket. Otherwise it voids every item and
        /// refreshes Ticket.
        /// </summary>
        public void VoidAllItems()
        {
            if (this.Ticket == null || this.TranHandle == 0)
                return;
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_VoidAll(this.CurrentInterface, this.TranHandle, ref this.Ticket, 10000), this._pluginLogger);
        }

        public void ApplyOffer(Offer offer, int itemIndex)
        {
            this._pluginLogger.Log(Domain.LoggingLevel.INFO, "FP3_Minus request sent to terminal for item index: " + itemIndex.ToString());
            // Converts the amount to hundredths, with the cast truncating. For example, 12.345
            // becomes 1234.5, and then 1234.
            int num = (int)((offer.OfferAmount) * new decimal(100));
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_Minus(this.CurrentInterface, this.TranHandle, num, offer.Description, ref this.Ticket, (ushort)itemIndex, 10000), this._pluginLogger);
        }

        /// <summary>
        /// Returns the port name stored in the interface XML, which includes the device prefix. For
        /// example, COM3 is stored as \\.\COM3.
        /// </summary>
        private string GetCurrentCOMPort()
        {
            ST_INTERFACE_XML_DATA stInterface = new ST_INTERFACE_XML_DATA();
            Json_GMPSmartDLL.FP3_GetInterfaceXmlDataByHandle(this.CurrentInterface, ref stInterface);
            return stInterface.PortName;
        }

        /// <summary>
        /// Reads the current interface record, replaces only the port name with the prefixed
        /// comPort and writes it back, so all other settings stay as they were.
        /// </summary>
        private string UpdateCOMPort(string comPort)
        {
            ST_INTERFACE_XML_DATA stInterface = new ST_INTERFACE_XML_DATA();
            Json_GMPSmartDLL.FP3_GetInterfaceXmlDataByHandle(this.CurrentInterface, ref stInterface);
            stInterface.PortName = "\\\\.\\" + comPort;
            Json_GMPSmartDLL.FP3_UpdateInterfaceXmlDataByHandle(this.CurrentInterface, ref stInterface);
            return stInterface.PortName;
        }

        /// <summary>
        /// Creates a serial interface. With IsTcpConnection set to 0, the IP and Port values are
        /// stored but the port name is the one used for the connection. The new handle is written
        /// straight into CurrentInterface.
        /// </summary>
        private void CreateInterface(string id)
        {
            ST_INTERFACE_XML_DATA stInterfaceXmlData = new ST_INTERFACE_XML_DATA();
            stInterfaceXmlData.BaudRate = 115200;
            stInterfaceXmlData.ByteSize = (byte)8;
            stInterfaceXmlData.CommTimeOut = 90000U;
            stInterfaceXmlData.IP = "127.0.0.0";
            stInterfaceXmlData.IpRetryCount = 3;
            stInterfaceXmlData.InterCharacterTimeOut = 100U;
            stInterfaceXmlData.IsTcpConnection = 0;
            stInterfaceXmlData.PortName = "\\\\.\\" + id;
            stInterfaceXmlData.Port = 7005;
            stInterfaceXmlData.RetryCounter = 3;
            stInterfaceXmlData.AckTimeOut = 3000U;
            ResponseHandler.CheckForError(Json_GMPSmartDLL.FP3_CreateInterface(ref this.CurrentInterface, id, (ushort)1, stInterfaceXmlData), this._pluginLogger);
        }
    }
    /// <summary>
    /// Credit-note details passed by ref to SendCreditNote.
    /// </summary>
    internal class ST_Gider_Pusulasi
    {
        public string AliciAdiSoyadi { get; set; }
        public string AliciAdres { get; set; }
        public string AliciUnvan { get; set; }
        public string SaticiAdiSoyadi { get; set; }
        public string FaturaSeri { get; set; }
        public string FaturaSira { get; set; }
        public string FaturaTarih { get; set; }
        public ushort StopajOrani { get; set; }
        public bool KDVDahil { get; set; }
    }

    internal class ST_SMMData
    {
        public string AdiSoyadi { get; set; }
        public string Adres { get; set; }
        public string VergiDairesi { get; set; }
        public string Unvan { get; set; }
        public string VknTckn { get; set; }
        public int StopajOrani { get; set; }
        public int TevkifatOrani { get; set; }
    }

    /// <summary>
    /// The name starts as an empty string rather than null.
    /// </summary>
    internal class ST_BankSubPaymentInfo
    {
        public ushort type;
        public uint amount;
        public string name;

        public ST_BankSubPaymentInfo()
        {
            this.name = "";
        }
    }

    /// <summary>
    /// The line starts as an empty string rather than null.
    /// </summary>
    internal class ST_printerDataForOneLine
    {
        public uint Flag;
        public byte lineLen;
        public string line;
        public ST_printerDataForOneLine()
        {
            this.line = "";
        }
    };
    internal class Z_tax
    {
        public long totalAmount;
        public long totalTax;
        public ushort taxRate;
    };
    /// <summary>
    /// The name is a fixed 12-byte buffer allocated in the constructor.
    /// </summary>
    internal class Z_cashier
    {
        public long totalAmount;
        public byte[] name;
        public Z_cashier()
        {
            this.name = new byte[12];
        }
    };
    internal class Z_cinema
    {
        public Z_sale sale;
        public Z_refund refund;
        public Z_invoiceSale invoiceSale;
    };
    /// <summary>
    /// The constructor creates 8 slots, but each Z_cinema element stays null until it is assigned.
    /// </summary>
    internal class Z_sectorData
    {
        public Z_cinema[] cinema;
        public Z_sectorData()
        {
            this.cinema = new Z_cinema[8];
        }
    };
}
