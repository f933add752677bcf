/*
 * Exposes Commands.Session.START_TRANSACTION as StatrTransaction. The constructor forwards
 * invoice, cashier, shift and business date in the same order, and POS_IP and POS_PORT are strings
 * that default to null.
 */
using System;
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class StatrTransaction : Commands.Session.START_TRANSACTION
    {
        public StatrTransaction(
                  string invoice,
                  string cashierID,
                  int shiftID,
                  DateTime BUSINESSDATE,
                  int SessionId = 0,
                  bool IsTrainingMode = false,
                  string POS_IP = null,
                  string POS_PORT = null
            ) :
           base(invoice, cashierID, shiftID, BUSINESSDATE, SessionId, IsTrainingMode, POS_IP, POS_PORT)
        {

        }
    }
}
