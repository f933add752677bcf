/*
 * Talks to a device over a serial port at 115200 baud, 8 data bits, no parity and one stop bit.
 * Ports come from PortName or from a WMI and registry search for plug-and-play ports whose
 * hardware id is in telladorPosDeviceIds. A port counts as connected only if a test payment
 * request sent through it comes back as a PaymentResponseVm. Each send reopens the port, writes,
 * and waits for SerialPortDataReceived to collect a whole JSON reply and complete
 * _responseReceived; a send started before the last one ends replaces the state it waits on.
 */
using TelreVia.Models;
using TelreVia.Utilities;
using DrabeRel.Enum;
using DrabeRel.Exceptions;
using DrabeRel.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarvoTo.Utilities
{
    public class ConnectionSerialPort : IConnectionHandler
    {
        private int _numberOfTries;
        /// <summary>
        /// Completed by SerialPortDataReceived with the reply text; a new one is made per send, and
        /// Disconnect clears it.
        /// </summary>
        private TaskCompletionSource<string> _responseReceived;
        /// <summary>
        /// Reply text gathered so far for the current send; the data handler also locks on it.
        /// </summary>
        private StringBuilder _responseData;
        /// <summary>
        /// Each id a device reports must equal one of these entries exactly, not just share a
        /// prefix.
        /// </summary>
        private string[] telladorPosDeviceIds = new[] { 
            @"USB\VID_2FB8&PID_21A6&REV_0318&MI_02", //A910
            @"USB\VID_2FB8&PID_21A6&MI_02" ,
            @"USB\VID_294A&PID_3101&REV_0310&MI_00", //A920
            @"USB\VID_294A&PID_3101&MI_00"
        };
        /// <summary>
        /// Written by SetConnected, ConnectTo and Disconnect; IsConnected only reads it.
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// Port every send uses; SetConnected sets it before its test send and leaves it pointing
        /// at a failed port after closing that port.
        /// </summary>
        private SerialPort _serialPort = null;
        private object _lockObject = new object();

        public ConnectionSerialPort(int numberOfTries = 3)
        {
            _numberOfTries = numberOfTries;
        }

        /// <summary>
        /// A port named here is used as is instead of the hardware-id search, which needs WMI and
        /// the Windows registry; empty keeps the search.
        /// </summary>
        public string PortName { get; set; }

        public List<SerialPort> Scan()
        {
            ConsoleUtility.DarkYellow($"[Serial] Finding Serial Com Ports ...");
            if (!string.IsNullOrEmpty(PortName))
            {
                // The named port is returned unchecked; it is first opened by the first send.
                return new List<SerialPort> { new SerialPort(PortName, 115200, Parity.None, 8, StopBits.One) };
            }
            List<SerialPort> devices = new List<SerialPort>();
            List<string> serialPorts = new List<string>();
            using (var searcher = new ManagementClass("Win32_PnPEntity"))
            {
                var ports = searcher.GetInstances();
                foreach (var port in ports)
                {
                    var classGuidObject = port.GetPropertyValue("ClassGuid");
                    // Skips entries with no class id or with a class id other than this fixed
                    // value, compared after upper-casing.
                    if (classGuidObject == null || classGuidObject.ToString().ToUpper() != "{4D36E978-E325-11CE-BFC1-08002BE10318}")
                    {
                        continue;
                    }
                    // Search the registry for COM Port's name
                    var pnpdeviceid = port.GetPropertyValue("PnpDeviceID").ToString();
                    var regkey = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Enum\" + pnpdeviceid + @"\Device Parameters";
                    // The port name comes from the device's registry key; an absent PortName value
                    // yields the empty default.
                    var friendlyName = Registry.GetValue(regkey, "PortName", "").ToString();
                    var hardwareId = (port.GetPropertyValue("HardwareID") as string[]);
                    for (var i = 0; i < hardwareId.Length; i++)
                    {
                        if (telladorPosDeviceIds.Contains(hardwareId[i]))
                        {
                            serialPorts.Add(friendlyName);
                            break;
                        }
                    }
                }

                // Sort then Reverse gives descending string order: COM3, COM10, COM7 become COM7,
                // COM3, COM10, as the string COM10 sorts before COM3.
                serialPorts.Sort();
                serialPorts.Reverse();

                for (int i = 0; i < serialPorts.Count(); i++)
                {
                    SerialPort port = new SerialPort();
                    {
                        port.PortName = serialPorts[i];//Set your board COM
                        port.BaudRate = 115200;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                    };
                    devices.Add(port);
                }

                if (devices.Count == 0)
                {
                    ConsoleUtility.Red($"[Serial] No Serial Com Ports Found");
                }
                else
                {
                    ConsoleUtility.Yellow($"[Serial] Found Ports");
                    for (int i = 0; i < devices.Count; i++)
                    {
                        ConsoleUtility.Yellow($"{i + 1}. {devices[i].PortName}");
                    }
                }
                return devices;
            }
        }

        /// <summary>
        /// Clears the port and flag, then runs up to _numberOfTries rescans, trying each port with
        /// a 1 s pause after a failure. A port that never answers costs about 12 s per round: 1 s
        /// before reopening, the 10 s test timeout and the 1 s pause.
        /// </summary>
        public bool Connect()
        {
            if (_numberOfTries == 0)
            {
                ConsoleUtility.Red($"[Serial] Number Of Tries = 0");
                return false;
            }

            isConnected = false;
            _serialPort = null;
            for (int i = 0; i < _numberOfTries; i++)
            {
                List<SerialPort> devices = this.Scan();
                for (int j = 0; j < devices.Count(); j++)
                {
                    ConnectTo(devices.ElementAt(j));
                    if (isConnected)
                    {
                        return true;
                    }
                    Thread.Sleep(1000);
                }
            }
            ConsoleUtility.Red($"[Serial] Can't connect to Serial Port Devices");
            return false;
        }

        public bool ConnectTo(SerialPort port)
        {
            ConsoleUtility.DarkYellow($"[Serial] Connecting to {port.PortName}");
            isConnected = SetConnected(port).GetAwaiter().GetResult();
            if (isConnected)
            {
                ConsoleUtility.Green($"[Serial] Connected to {port.PortName} Successfully");
            }
            else
            {
                ConsoleUtility.Red($"[Serial] Can't connect to {port.PortName}");
            }
            return isConnected;
        }

        /// <summary>
        /// Sets _serialPort first because SendCommandAndGetResult works on the field. Any error, or
        /// the empty string returned for a swallowed send error, which JsonConvert turns into null,
        /// leaves paymentResponse null, so the port is closed and false is returned.
        /// </summary>
        public async Task<bool> SetConnected(SerialPort port)
        {
            _serialPort = port;
            PaymentResponseVm paymentResponse = null;
            try
            {
                var command = TestingUtility.getTestPaymentRequest().ToSerializeJson();
                var result = await SendCommandAndGetResult(command, 10000).ConfigureAwait(false);
                paymentResponse = JsonConvert.DeserializeObject<PaymentResponseVm>(result);
            }
            catch (Exception)
            {
            }
            isConnected = paymentResponse != null;
            if (isConnected)
            {
                _serialPort = port;
            }
            else
            {
                try
                {
                    port.Close();
                }
                catch (Exception)
                {
                }
            }
            return isConnected;
        }

        /// <summary>
        /// When the flag is false it first runs Disconnect, which sends the disconnect command and
        /// can block for over 10 s if a port is still set.
        /// </summary>
        public bool IsConnected()
        {
            if (!isConnected) Disconnect();
            return isConnected;
        }

        /// <summary>
        /// As with Bluetooth, interface callers get the 300000 ms default, not 91000. Under
        /// _lockObject the port is closed if open, then after 1 s it is reopened, the reply state
        /// is reset and the command is written with a 10 s write timeout. A null _serialPort throws
        /// here, and because that error matches no case in the catch, an empty string is returned.
        /// </summary>
        public async Task<string> SendCommandAndGetResult(string command, int timeoutMilliseconds = 91000)
        {
            try
            {
                lock (_lockObject)
                {
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.DiscardOutBuffer();
                        _serialPort.DiscardInBuffer();
                        _serialPort.Dispose();
                        _serialPort.Close();
                    }
                    Thread.Sleep(1000);
                    _serialPort.Open();
                    _responseReceived = new TaskCompletionSource<string>();
                    _responseData = new StringBuilder();
                    // The handler is added on every call; the port closes once the data read so
                    // far makes a whole JSON reply, ending that exchange.
                    _serialPort.DataReceived += SerialPortDataReceived;
                    _serialPort.WriteTimeout = 10000;
                    _serialPort.Write(command);
                }

                var received = await Task.WhenAny(_responseReceived.Task, Task.Delay(timeoutMilliseconds)).ConfigureAwait(false);
                string result = "";
                if (received == _responseReceived.Task)
                    result = await (received as Task<string>).ConfigureAwait(false);
                else
                {
                    throw new TimeOutException("Connection TimeOut");
                }

                ConsoleUtility.Yellow("\nRaw Data Recieved From POS Through " + CurrentConnectionType().GetDescription() + " -> " + result + "\n");
                if (string.IsNullOrEmpty(result))
                {
                    throw new EmptyResponseException("Empty Response From POS");
                }
                result = StringUtility.GetJsonFromDublicateJsonString(result);
                return result;
            }
            catch (Exception ex)
            {
                // IO, access and write-timeout errors, direct or wrapped, map to a disconnect;
                // timeouts and empty replies pass through, other errors return "".
                if (ex is IOException || ex is UnauthorizedAccessException || (ex is TimeoutException && !(ex is TimeOutException))
                    || ex.InnerException is IOException || ex.InnerException is SerialPortDisconnectedException)
                {
                    // Here System.TimeoutException is the 10 s write timeout, and
                    // UnauthorizedAccessException can come from Open when the port is held
                    // elsewhere; neither is the reply-wait TimeOutException rethrown below.
                    throw new SerialPortDisconnectedException("Serial Com Port is closed or device was disconnected");
                }
                if(ex is TimeOutException)
                {
                    throw ex;
                }
                if(ex is EmptyResponseException)
                {
                    throw ex;
                }
                return "";
            }
        }

        /// <summary>
        /// Gathers the chunks until they make a whole JSON reply (or a duplicated one), then closes
        /// the port.
        /// </summary>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises this on a worker thread, so text is appended under a lock. Each
            // time, the whole trimmed text, not just the new chunk, is tested.
            SerialPort serialPort = (SerialPort)sender;

            // After a reply has closed the port, later events return here.
            if (!serialPort.IsOpen) return;

            string serialData;
            lock (_responseData)
            {
                serialData = _responseData.Append(serialPort.ReadExisting()).ToString().Trim();
            }
            if (!string.IsNullOrEmpty(serialData) && StringUtility.GetJsonFromDublicateJsonString(serialData).IsValidJson(false))
            {
                // Closing before completing makes later events stop at the IsOpen check;
                // TrySetResult ignores a repeat completion.
                serialPort.Close();
                _responseReceived.TrySetResult(serialData);
            }
        }

        /// <summary>
        /// First sends the disconnect command the normal way, which reopens the port, and ignores
        /// its result or error. Then, under the lock, it drops the reply source, closes the port if
        /// it is still open and waits 1 s. It always returns true and leaves _serialPort null, so
        /// later sends return an empty string until Connect runs.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                try
                {
                    var result = SendCommandAndGetResult("COMPORT_DISCONNECT_DEVICE", 10000).GetAwaiter().GetResult();

                }catch(Exception)
                {
                }

                lock (_lockObject)
                {
                    _responseReceived = null;
                    if (_serialPort is not null)
                    {
                        if (_serialPort.IsOpen)
                        {
                            _serialPort.DiscardOutBuffer();
                            _serialPort.DiscardInBuffer();
                            _serialPort.Dispose();
                            _serialPort.Close();
                        }
                    }
                    Thread.Sleep(1000);
                }

            }
            catch (Exception)
            {
            }
            isConnected = false;
            _serialPort = null;
            return true;
        }

        /// <summary>
        /// Empty when no port is set.
        /// </summary>
        public string CurrentConnectionName()
        {
            string result = "";
            if (_serialPort is not null)
            {
                result = _serialPort?.PortName ?? "";
            }
            return result;
        }

        public ConnectionType CurrentConnectionType()
        {
            return ConnectionType.Serial;
        }
    }
}
