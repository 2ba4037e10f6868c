/*
 * Exchanges framed messages with a pinpad over a serial port configured from PosReceiver.data.
 * openPort builds the port from comPort, baudRate and dataBits, with even parity and one stop bit.
 * The send methods open the port if needed, write, and close it again; receiveData opens it, reads
 * one frame and closes it. Each method logs a failure and returns false or null instead of
 * throwing.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Collections.Generic;
using NLog;
using EFT_LORDATIX;

namespace EFT_RENLAREX
{
    public class SerialPortHandler
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Until openPort succeeds, this holds a default-constructed SerialPort, which the other
        /// methods use as it is.
        /// </summary>
        SerialPort port = new SerialPort();

        public bool openPort()
        {
            try
            {
                Logger.Info("Opening serial connection..");
                // A non-numeric baudRate or dataBits, a missing entry, or a busy port lands in the
                // catch and returns false.
                port = new SerialPort(PosReceiver.data["comPort"], Int32.Parse(PosReceiver.data["baudRate"]), Parity.Even, (int) Int16.Parse(PosReceiver.data["dataBits"]), StopBits.One);
                port.Open();
                Logger.Info("Serial connection successful on com: " + port.PortName);

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Error opening serial connection: " + e.Message);
                return false;
            }
        }

        public void closePort()
        {
            try
            {
                Logger.Info("Closing socket..");
                // Close runs before Dispose; an exception from either is only logged.
                port.Close();
                if (port != null) port.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error("Error in closing serial port: " + e.Message);
            }
        }

        public bool sendData(String data)
        {
            try
            {
                Logger.Info("Sending data to the pinpad");

                // Both branches send the same bytes and close the port afterwards, so every
                // successful call leaves the port closed.
                if (!port.IsOpen)
                {
                    port.Open();

                    byte[] bytesData = System.Text.Encoding.ASCII.GetBytes(data);
                    byte[] bytesData2 = new byte[bytesData.Length + 1];
                    bytesData.CopyTo(bytesData2, 0);
                    // The LRC byte is appended after the data: for example, bytes 02 41 42 are
                    // sent as 02 41 42 03.
                    bytesData2[bytesData2.Length - 1] = calculateLRC(System.Text.Encoding.ASCII.GetBytes(data));

                    port.Write(bytesData2, 0, bytesData2.Length);
                    port.Close();

                    return true;
                }
                else if (port.IsOpen)
                {
                    byte[] bytesData = System.Text.Encoding.ASCII.GetBytes(data);
                    byte[] bytesData2 = new byte[bytesData.Length + 1];
                    bytesData.CopyTo(bytesData2, 0);
                    bytesData2[bytesData2.Length - 1] = calculateLRC(System.Text.Encoding.ASCII.GetBytes(data));

                    port.Write(bytesData2, 0, bytesData2.Length);
                    port.Close();

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error in sending data:c " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends one byte with no LRC appended and leaves the port closed afterwards.
        /// </summary>
        public bool sendCharData(char data)
        {
            try
            {
                Logger.Info("Sending ack/nack to the pinpad");

                if (!port.IsOpen)
                {
                    port.Open();
                    // The char is sent as a single byte. An ASCII
                    // control char such as 0x06 goes out as 06.
                    Byte[] bytes = new Byte[] { (byte)data };
                    port.Write(bytes, 0, bytes.Length);
                    port.Close();
                    return true;
                }
                else if (port.IsOpen)
                {
                    Byte[] bytes = new Byte[] { (byte)data };
                    port.Write(bytes, 0, bytes.Length);
                    port.Close();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error in sending ack/nack: " + e.Message);
                return false;
            }
        }

        public String receiveData()
        {
            try
            {
                Logger.Info("Start receiving data from the pinpad");

                // The send methods close the port after each write, so it is expected to be closed
                // here. Open on an already open port throws, and the method returns null.
                port.Open();
                if (port.IsOpen)
                {
                    const char E = (char)3;

                    StringBuilder sb = new StringBuilder();
                    char tmp = '0';
                    // Reads character by character until the character with code 3 (E), then reads
                    // exactly one more character, and keeps both in the result. ReadChar blocks
                    // until data arrives or the port's read timeout expires.
                    while (tmp != E)
                    {
                        tmp = (char)port.ReadChar();
                        sb.Append(tmp);
                    }
                    tmp = (char)port.ReadChar();
                    sb.Append(tmp);
                    Logger.Info("\n-----------------------PINPAD----------------------------\n");
                    Logger.Info("Received incoming data from the pinpad..");
                    Logger.Info(sb.ToString());
                    Logger.Info("\n-----------------------PINPAD----------------------------\n");

                    port.Close();
                    return sb.ToString();
                }
                return null;
            }
            catch (Exception e)
            {
                Logger.Error("Error in receiving data: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// XORs every byte from index 1 onward, skipping the first: for 02 41 42 the result is 41
        /// XOR 42 = 03. An empty or one-byte array gives 0.
        /// </summary>
        private byte calculateLRC(byte[] data)
        {
            try
            {
                byte lrc = 0;
                for (int i = 1; i < data.Length; i++)
                {
                    lrc ^= data[i];
                }
                return lrc;
            }
            catch (Exception e)
            {
                Logger.Error("Error in calculating lrc: " + e.Message);
                return 0;
            }
        }
    }
}
