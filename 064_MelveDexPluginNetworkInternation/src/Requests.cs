/*
 * Holds one Info per command, each preset with its Header name. A caller sets Body and reads
 * FullMessage, which joins header and body with a single space. ResponseHandler also uses Info to
 * hold a parsed reply's header and body.
 */
namespace MelveDex.Plugin.NetworkInternational
{
    /// <summary>
    /// These are instance fields, so each new Requests starts with empty bodies and no body carries
    /// over between calls.
    /// </summary>
    public class Requests
    {
        public Info Connect = new Info(Header.Connect);
        public Info GetServerInfo = new Info(Header.GetServerInfo);
        public Info GetTransactionAndTypes = new Info(Header.GetTransactionAndTypes);
        public Info StartTransaction = new Info(Header.StartTransaction);
        public Info CancelTransaction = new Info(Header.CancelTransaction);
        public Info GetStatus = new Info(Header.GetStatus);
        public Info GetResult = new Info(Header.GetResult);
        public Info Report = new Info(Header.Report);
        public Info UpdateTransaction = new Info(Header.UpdateTransaction);
    }

    public class Info
    {
        public string Header { get; }
        public string Body { get; set; }
        public string FullMessage => this.Header + " " + this.Body;

        public Info(string header)
        {
            this.Header = header;
        }
    }
}
