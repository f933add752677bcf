/*
 * Checks whether the PIN pad is ready by connecting through GW, sending a Status command and
 * comparing the reported APP_VERSION with a minimum. Results are kept in static properties, so
 * every HealthCheck instance and any caller share one set of flags. Each new instance resets them.
 * Progress and errors go to subscribers of UpdateStatusLine as MessageType and text pairs, using
 * message strings imported statically from Message. The pad's model name also selects a product
 * picture for display.
 */
using System;
using MX.Models;
using System.Linq;
using System.Drawing;
using static MX.Models.Message;

namespace MX
{
    public class HealthCheck
    {
        static HealthCheck()
        {
            // Gives Picture a default before any instance exists, so static readers never see null
            // even if GetPinPadModel never takes the branch that sets it.
            Picture = Media.p400;
        }
        public static bool IsTerminalReady { get; protected set; }
        public static bool IsTerminalConnected { get; protected set; }
        public static bool IsTerminalPaired { get; protected set; }
        public static bool IsTerminalUpdated { get; protected set; }
        public static string Status { get; protected set; }
        public static string AppVersion { get; protected set; }
        public static string DllVersion { get; protected set; }
        public static string Model { get; protected set; }
        public static Image Picture { get; protected set; }

        public event updateStatusLine UpdateStatusLine;


        private void updateCallBack(MessageType mt, string message)
        {
            // Invoking an event with no subscribers would throw, so the null check makes every
            // progress message optional.
            if (UpdateStatusLine != null)
                UpdateStatusLine(mt, message);
        }

        public HealthCheck()
        {
            // Clears the shared static flags and texts from any earlier check, then reads the pad
            // model so Model and Picture are filled before Run.
            IsTerminalConnected = false;
            IsTerminalPaired = false;
            IsTerminalReady = false;
            IsTerminalUpdated = false;
            Status = "";
            AppVersion = "";
            DllVersion = "";
            GetPinPadModel();
        }


        // get the Pinpad model and update the picture
        public static string GetPinPadModel()
        {
            // Model and Picture are updated only when GeneralInfo.Model is blank. Otherwise the
            // return value comes from GeneralInfo.Model and both static properties keep their
            // earlier values.
            if (string.IsNullOrWhiteSpace(GeneralInfo.Model))
            {
                // MxParams is disposable, and the using block disposes it as soon as the model has
                // been read.
                using (MxParams p = new MxParams())
                {
                    Model = p.PinPadModel.ToString();
                    Picture = GetPicture(Model);
                }
                return Model;
            }
            else
            {
                // Any model name containing "P400" is reported as plain "P400". Other names are
                // returned exactly as stored.
                if (GeneralInfo.Model.Contains("P400"))
                    return "P400";
                else
                    return GeneralInfo.Model;
            }

        }



        #region Event_handling

        public static Image GetPicture(string model)
        {
            // Compares the name with each pinPadlModel enum name in turn. Any unmatched name,
            // including an empty one, gets the MX925 picture.
            if (model == pinPadlModel.MX925.ToString())
                return Media.mx925;

            else if (model == pinPadlModel.MX915.ToString())
                return Media.mx915;

            else if (model == pinPadlModel.CARBON10.ToString())
                return Media.CARBON10;

            else if (model == pinPadlModel.CARBON8.ToString())
                return Media.carbon8;

            else if (model == pinPadlModel.P400.ToString())
                return Media.p400;

            else if (model == pinPadlModel.P200.ToString())
                return Media.P200;

            else if (model == pinPadlModel.E285.ToString())
                return Media.e285;

            else if (model == pinPadlModel.UX300.ToString())
                return Media.UX300;

            else
                return Media.mx925;
        }

        /// <summary>
        /// Returns true only when connected, paired and updated. The whole part of minVer is compared
        /// with main and its tenths with minor, taken from APP_VERSION "main_minor", e.g. "2_5" is
        /// 2.5, so a minVer of 2.4 passes.
        /// </summary>
        public bool Run(Decimal minVer = 1.00M)
        {
            // Reads the model first so the opening progress line can name it.
            string Model = GetPinPadModel();


            // Sets Message.Culture to the calling thread's culture before any message text below
            // is read.
            Message.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            bool res = false;

            updateCallBack(MessageType.clear, HealthCheckProgress + "  " + Model);

            DllVersion = new GeneralInfo().GetVersion();

            GW Gatway = new GW();

            updateCallBack(MessageType.note, TryToConnect);

            // If the connection fails, the Status command is skipped. The paired, updated and
            // ready flags then keep their values from the constructor or an earlier Run, and the
            // method returns false.
            IsTerminalConnected = Gatway.Connect();

            if (!IsTerminalConnected)
                updateCallBack(MessageType.error, TerminalNotFound);
            else
            {
                updateCallBack(MessageType.note, TerminalFound);

                // A null response leaves AppVersion, Status and the paired and updated flags
                // untouched, so after a fresh constructor the readiness check below fails.
                Models.CommandsStruct.Response Result = new Status().SendCommand();

                if (Result != null)
                {
                    AppVersion = Result.APP_VERSION;

                    // Starting values only. Both are overwritten by TryParse once an underscore is
                    // present.
                    Decimal MainVersion = 1;
                    Decimal MinurVersion = 0;

                    // Without an underscore IsTerminalUpdated keeps its earlier value, which is
                    // false after the constructor. TryParse sets a part to 0 when it fails, so
                    // "x_3" gives main 0, minor 3.
                    if (!string.IsNullOrWhiteSpace(AppVersion) && AppVersion.Contains('_'))
                    {
                        Decimal.TryParse(AppVersion.Split('_')[0], out MainVersion);
                        Decimal.TryParse(AppVersion.Split('_')[1], out MinurVersion);



                        // Worked example: with minVer 2.45, minMain is 2 and the scaled fraction
                        // is 4.5. Then "2_4" fails, "2_5" and "3_0" pass, and "1_9" fails. With
                        // the default 1.00 the fraction is 0, so any minor passes when main is 1.
                        Decimal minMain = Decimal.Truncate(minVer);
                        IsTerminalUpdated = (MainVersion > minMain) || (MainVersion == minMain && (minVer - minMain) * 10 <= MinurVersion);

                        if (!IsTerminalUpdated)
                            updateCallBack(MessageType.error, TerminalIsNotUpdated);
                    }
                    // Pairing is taken from the command's success flag, and Status keeps the
                    // terminal's POS_TEXT for display.
                    IsTerminalPaired = Result.IsSuccess;
                    Status = Result.POS_TEXT;
                }

                if (!IsTerminalUpdated)
                    updateCallBack(MessageType.error, TerminalIsNotUpdated);


                if (!IsTerminalPaired)
                    updateCallBack(MessageType.error, TerminalIsNotPaired);

                // All three conditions are needed. The result is stored in the shared
                // IsTerminalReady flag and also returned.
                res = IsTerminalReady = IsTerminalUpdated && IsTerminalPaired && IsTerminalConnected;
            }

            if (res)
                updateCallBack(MessageType.done, Ready);

            return res;
        }

        #endregion
    }
}
