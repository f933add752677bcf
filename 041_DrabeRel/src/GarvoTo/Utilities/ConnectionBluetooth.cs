/*
 * Talks to a device over a Bluetooth socket using the InTheHand BluetoothClient. Connect scans for
 * nearby devices and tries each in turn until a socket opens, and that success sets isConnected
 * and the device name. SendCommandAndGetResult writes the command as UTF-8, and ReadFromStream
 * gathers the reply and trims it to the first whole JSON object while a timeout races the read.
 * _lockObject keeps a write and Disconnect from overlapping, and Disconnect leaves a fresh client
 * behind for the next Connect.
 */
using TelreVia.Models;
using TelreVia.Utilities;
using DrabeRel.Enum;
using DrabeRel.Exceptions;
using DrabeRel.Interfaces;
using InTheHand.Net.Sockets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarvoTo.Utilities
{
    public class ConnectionBluetooth : IConnectionHandler
    {
        /// <summary>
        /// Number of scan rounds Connect runs; zero makes Connect fail at once.
        /// </summary>
        private int _numberOfTries;
        /// <summary>
        /// Service id that SetConnected enables on the device and then uses as the connect target.
        /// </summary>
        private Guid UUID_SECURE_ID = Guid.Parse("f1826ebf-dada-4544-9b02-c1d36910d997");
        /// <summary>
        /// Cached link state, written by SetConnected, ConnectTo and Disconnect and refreshed by
        /// IsConnected's socket polls.
        /// </summary>
        private bool isConnected = false;

        private BluetoothClient _client = null;
        private object _lockObject = new object();

        private string currentConnectionName = "";

        public ConnectionBluetooth(int numberOfTries = 3)
        {
            _numberOfTries = numberOfTries;
        }

        /// <summary>
        /// Builds the client on first use and returns an empty list if that throws, so callers see
        /// no devices rather than an error. Discovery is capped at 100 devices and blocks until it
        /// ends; names are printed numbered from 1.
        /// </summary>
        public List<BluetoothDeviceInfo> Scan()
        {
            ConsoleUtility.DarkYellow($"[Bluetooth] Finding Bluetooth Devices ...");
            if (_client == null)
            {
                try
                {
                    _client = new BluetoothClient();
                }
                catch (Exception)
                {
                    return new List<BluetoothDeviceInfo>();
                }
            }
            List<BluetoothDeviceInfo> devices = _client.DiscoverDevices(100, false, true, false).ToList();
            if (devices.Count == 0)
            {
                ConsoleUtility.Red($"[Bluetooth] No Bluetooth Devices Found");
            }
            else
            {
                ConsoleUtility.Yellow($"[Bluetooth] Found Devices");
                for (int i = 0; i < devices.Count; i++)
                {
                    ConsoleUtility.Yellow($"{i + 1}. {devices[i].DeviceName}");
                }
            }
            return devices;
        }

        /// <summary>
        /// Resets the state, then runs up to _numberOfTries rounds, each rescanning and trying
        /// every device found with a 1 s pause after each failure, and returns true at the first
        /// success. For example, 3 tries against 2 failing devices make 6 attempts and about 6 s of
        /// pauses, plus scan time.
        /// </summary>
        public bool Connect()
        {
            if (_numberOfTries == 0)
            {
                ConsoleUtility.Red($"[Bluetooth] Number Of Tries = 0");
                return false;
            }

            isConnected = false;
            currentConnectionName = "";
            try
            {
                // A failed construction is ignored, so _client keeps its earlier value and
                // IsBluetoothEnabled decides from that.
                _client = new BluetoothClient();
            }
            catch (Exception)
            {
            }

            if (!IsBluetoothEnabled())
            {
                return false;
            }

            for (int i = 0; i < _numberOfTries; i++)
            {
                if (isConnected)
                {
                    return true;
                }
                List<BluetoothDeviceInfo> devices = this.Scan();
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
            ConsoleUtility.Red($"[Bluetooth] Can't connect to Bluetooth Devices");
            return false;
        }

        /// <summary>
        /// Stores SetConnected's outcome in isConnected, which Connect reads instead of this return
        /// value.
        /// </summary>
        public bool ConnectTo(BluetoothDeviceInfo device)
        {
            ConsoleUtility.DarkYellow($"[Bluetooth] Connecting to {device.DeviceName}");
            isConnected = SetConnected(device);
            if (isConnected)
            {
                currentConnectionName = device.DeviceName??"";
                ConsoleUtility.Green($"[Bluetooth] Connected to {device.DeviceName} Successfully");
            }
            else
            {
                ConsoleUtility.Red($"[Bluetooth] Can't connect to {device.DeviceName}");
            }
            return isConnected;
        }

        /// <summary>
        /// Enables the service on the device, then opens the socket to its address; an exception
        /// from either step returns false without setting the name.
        /// </summary>
        public bool SetConnected(BluetoothDeviceInfo device)
        {
            try
            {
                device.SetServiceState(UUID_SECURE_ID, true);
                _client.Connect(device.DeviceAddress, UUID_SECURE_ID);
                currentConnectionName = device.DeviceName ?? "";
                isConnected = true;
                return isConnected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Probes the socket instead of trusting the flag: seeing it both readable and writable
        /// with no bytes pending counts as a dropped link. It polls up to three times, 1 s apart,
        /// stopping at the first healthy result; otherwise, or with a null client, it calls
        /// Disconnect, so a dead link takes about 4 s to report.
        /// </summary>
        public bool IsConnected()
        {
            if (_client is not null)
            {
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        var readable = _client.Client.Poll(0, SelectMode.SelectRead);
                        var writable = _client.Client.Poll(0, SelectMode.SelectWrite);
                        isConnected = !(readable && writable) || _client.Client.Available > 0;
                        if (isConnected) break;
                    }
                    catch { isConnected = false; }
                    Thread.Sleep(1000);
                }
            }
            else
            {
                isConnected = false;
            }

            if (!isConnected) Disconnect();

            return isConnected;
        }

        /// <summary>
        /// Only checks that a client object exists; the adapter itself is not queried.
        /// </summary>
        public bool IsBluetoothEnabled()
        {
            ConsoleUtility.DarkYellow($"[Bluetooth] Checking Bluetooth Service");
            if (_client is null)
            {
                ConsoleUtility.Red($"[Bluetooth] Bluetooth is turned off or not supported on this PC");
            }
            else
            {
                ConsoleUtility.DarkYellow($"[Bluetooth] Bluetooth is supported");
            }
            return _client is not null;
        }

        /// <summary>
        /// Callers holding an IConnectionHandler get the interface's 300000 ms default, because C#
        /// takes optional values from the declared type; only calls on ConnectionBluetooth itself
        /// use 91000. If the Task.Delay finishes first, TimeOutException is thrown and the read
        /// task is not awaited.
        /// </summary>
        public async Task<string> SendCommandAndGetResult(string command, int timeoutMilliseconds = 91000)
        {
            try
            {
                // A null _client throws here; that error is not IO-related, so the catch returns
                // an empty string.
                var stream = _client.GetStream();

                lock (_lockObject)
                {
                    stream.WriteTimeout = 10000;
                    WriteToStream(stream, command);
                }
                stream.ReadTimeout = timeoutMilliseconds;

                var readFromStream = ReadFromStream(stream);
                var receivedTask = await Task.WhenAny(readFromStream, Task.Delay(timeoutMilliseconds)).ConfigureAwait(false);
                string result = "";
                if (receivedTask == readFromStream)
                    result = await readFromStream.ConfigureAwait(false);
                else
                {
                    throw new TimeOutException("Connection TimeOut");
                }

                if (string.IsNullOrEmpty(result))
                {
                    throw new EmptyResponseException("Empty Response From POS");
                }

                result = StringUtility.GetJsonFromDublicateJsonString(result);
                return result;
            }
            catch (Exception ex)
            {
                // IO failures, direct or wrapped, are mapped to a disconnect; timeouts, disconnects
                // and empty replies pass through; any other error returns "".
                if(ex is IOException || ex.InnerException is IOException)
                {
                    throw new BluetoothDisconnectedException("Bluetooth is turned off or the device was disconnected");
                }
                if (ex is TimeOutException || ex is BluetoothDisconnectedException)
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
        /// Only failures wrapping a SocketException become a disconnect; any other write error is
        /// swallowed, and the caller goes on to read as if the command had been sent.
        /// </summary>
        public void WriteToStream(NetworkStream stream, string request)
        {
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(request);
                stream.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                if (ex.InnerException is SocketException)
                {
                    throw new BluetoothDisconnectedException("Bluetooth is turned off or the device was disconnected");
                }
            }
        }

        /// <summary>
        /// Reads 1024-byte chunks, waiting 1 s after each so more can arrive, until no data is
        /// waiting. If the text holds "}}", it is cut from the first '{', cleared of NULs and split
        /// on "}}", and pieces are rejoined with "}}" until the prefix parses. For
        /// {"a":{"b":1}}{"a":{"b":1}} the pieces are {"a":{"b":1, the same and an empty one, so the
        /// first plus "}}" is returned; if none parses, the cut text is.
        /// </summary>
        public async Task<string> ReadFromStream(NetworkStream stream)
        {
            var result = "";
            try
            {
                byte[] buffer = new byte[1024];
                StringBuilder resultBuilder = new StringBuilder();

                do
                {
                    int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                    // Only the bytes filled by this read are converted.
                    string currentData = StringUtility.GetHexStringFrom(buffer.Take(bytesRead).ToArray());
                    resultBuilder.Append(currentData);
                    await Task.Delay(1000);
                }while(stream.DataAvailable);
                result = resultBuilder.ToString();
                ConsoleUtility.Yellow("\nRaw Data Recieved From POS Through " + CurrentConnectionType().GetDescription() + " -> " + result + "\n");

                if (result.Contains("}}"))
                {
                    // With "}}" present but no '{', IndexOf gives -1 and Substring throws, so the
                    // catch returns the uncut text.
                    result = result.Substring(result.IndexOf('{'));
                    result = result.Replace("\0", "");

                    string[] resultArr = result.Split(new[] { "}}" }, StringSplitOptions.None);

                    StringBuilder resultArrBuilder = new StringBuilder();

                    for (int i = 0; i < resultArr.Length; i++)
                    {
                        resultArrBuilder.Append(resultArr[i] + "}}");
                        var temp = resultArrBuilder.ToString();
                        if (JsonExtension.IsValidJson(temp, false))
                        {
                            result = temp;
                            Console.WriteLine(result);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other error returns an empty string if reading itself failed, or the uncut
                // text if a later step failed.
                if (ex.InnerException is SocketException)
                {
                    throw new BluetoothDisconnectedException("Bluetooth is turned off or the device was disconnected");
                }
                return result;
            }

            return result;
        }

        /// <summary>
        /// Closes the socket, stream and client under _lockObject, then creates a new client for
        /// Scan and Connect to use. Errors are swallowed, and if closing throws, _client keeps the
        /// old client. It always returns true after clearing the name and flag.
        /// </summary>
        public bool Disconnect()
        {
            try
            {

                lock (_lockObject)
                {
                    if (_client is not null && _client.GetStream() is not null)
                    {
                        if (_client.Client != null)
                        {
                            _client.Client?.Close();
                        }
                        _client.GetStream()?.Close();
                        _client.Close();
                    }
                    _client = new BluetoothClient();
                    Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {
            }

            currentConnectionName = "";
            isConnected = false;
            return true;
        }

        public string CurrentConnectionName()
        {
            return currentConnectionName;
        }

        public ConnectionType CurrentConnectionType()
        {
            return ConnectionType.Bluetooth;
        }
    }
}
