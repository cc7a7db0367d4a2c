using System;
using System.IO.Ports;
using HyperFlasher.Common.Handler;

namespace HyperFlasher.Common.Service
{
    /// <summary>
    /// One serial connection to the device. Received text is handed to the registered handler on
    /// the port's worker thread.
    /// </summary>
    public class SerialConnectionService
    {
        public const int BaudRate = 115200;

        private SerialPort _serialPort;
        private ISerialDataReceivedHandler _dataReceivedHandler;

        public void RegisterDataReceivedHandler(ISerialDataReceivedHandler dataReceivedHandler)
        {
            _dataReceivedHandler = dataReceivedHandler;
        }

        /// <summary>
        /// A port that cannot be opened leaves the service disconnected; IsConnected tells.
        /// </summary>
        public void Connect(string comPort)
        {
            Disconnect();
            var serialPort = new SerialPort(comPort, BaudRate);
            serialPort.DataReceived += SerialPort_DataReceived;
            try
            {
                serialPort.Open();
                _serialPort = serialPort;
            }
            catch (Exception)
            {
                serialPort.Dispose();
            }
        }

        public bool IsConnected()
        {
            return _serialPort != null && _serialPort.IsOpen;
        }

        public void Disconnect()
        {
            if (_serialPort != null)
            {
                _serialPort.DataReceived -= SerialPort_DataReceived;
                _serialPort.Close();
                _serialPort = null;
            }
        }

        public void SendText(string text)
        {
            if (IsConnected())
            {
                _serialPort.Write(text);
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var data = ((SerialPort)sender).ReadExisting();
            _dataReceivedHandler?.HandleDataReceived(data);
        }
    }
}
