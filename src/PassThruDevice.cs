using System;
using System.Collections.Generic;
using System.Linq;
using SAE.J2534;

namespace Ecu.Tools
{
    // K-line (ISO 14230) link to one ECU through a J2534 pass-thru device
    public class PassThruDevice
    {
        public API fc_API;
        public Device fc_Device;
        private Channel fc_Channel;
        private byte fc_TesterAddress;

        public bool fi_ConnectDevice(Baud m_baud)
        {
            try
            {
                fc_Channel = fc_Device.GetChannel(Protocol.ISO14230, m_baud, ConnectFlag.NONE);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                fc_Channel = null;
                return false;
            }
        }

        // SET_CONFIG: DATA_RATE to the baud, the given parameter (NODE_ADDRESS) to the tester's address
        public bool fi_SendMessage(byte m_value, Parameter m_parameter, Baud m_baud)
        {
            try
            {
                fc_Channel.SetConfig(Parameter.DATA_RATE, (int)m_baud);
                fc_Channel.SetConfig(m_parameter, m_value);
                fc_TesterAddress = m_value;
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        // StartCommunication (service 81) with the target ECU by fast init: true when it answers C1
        public bool fi_ISO_StartToSend(byte m_target, bool m_fastInit)
        {
            if (!m_fastInit)
                return false;

            try
            {
                Message answer = fc_Channel.FastInit(new Message(new byte[] { 0x81, m_target, fc_TesterAddress, 0x81 }));
                return answer.Data.Length > 3 && answer.Data[3] == 0xC1;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        // m_buff: [source, target, service, data...], sent as the frame [80 + data length, target, source, service, data...]
        public bool fi_SendDataHEXString(byte[] m_buff, bool m_checksum)
        {
            List<byte> frame = new List<byte>();
            frame.Add((byte)(0x80 + m_buff.Length - 2));
            frame.Add(m_buff[1]);
            frame.Add(m_buff[0]);
            frame.AddRange(m_buff.Skip(2));
            if (m_checksum)
                frame.Add((byte)frame.Sum(b => (int)b));

            try
            {
                fc_Channel.SendMessage(frame);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        // One frame from the ECU: its data without the header; false when nothing came or the answer is negative (7F)
        public bool fi_AcquireMessage(ref PassThruMessage m_message)
        {
            try
            {
                GetMessageResults results = fc_Channel.GetMessage();
                if (results.Result != ResultCode.STATUS_NOERROR || results.Messages.Length < 1)
                    return false;

                byte[] data = results.Messages[0].Data.Skip(3).ToArray();
                if (data.Length < 1 || data[0] == 0x7F)
                    return false;

                m_message.Data = data;
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
    }

    public class PassThruMessage
    {
        public byte[] Data;
    }
}
