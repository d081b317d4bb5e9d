using System;
using System.Net.Sockets;
using BrateRex.Qx.Module.Common.Service;

namespace BrateRex.Qx.GroundWire.HelperInfo
{
    /// <summary>
    /// Ground wires: their state, kept on the ground-wire equipment, and the commands sent to
    /// their lock controller. A command frame is the command byte, the length of the data and the
    /// data; the controller answers with one byte, 1 when it carried the command out.
    /// </summary>
    public class GWHelper
    {
        public static readonly GWHelper I = new GWHelper();

        private const int ConnectTimeout = 3000;

        /// <summary>Sets the state of the ground-wire equipment numbered strCode; "" or the error.</summary>
        public string ChangeUS_ST(string strCode, string strCompanyID, string strState)
        {
            try
            {
                var service = new CM_EQ_MA_Service();
                var eq = service.GetOne(strCode, strCompanyID);
                if (eq != null)
                {
                    eq.EQ_MA_EL_ST = int.Parse(strState);
                    service.Update(eq, true);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends the command to the controller at strAddress ("host:port") and returns its answer;
        /// 0 when the controller cannot be reached or does not answer.
        /// </summary>
        public int Send(string strAddress, byte command, byte[] data, string strEntity)
        {
            try
            {
                string[] parts = strAddress.Split(':');
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(parts[0], int.Parse(parts[1])).Wait(ConnectTimeout)) return 0;
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = ConnectTimeout;
                    byte[] frame = new byte[data.Length + 2];
                    frame[0] = command;
                    frame[1] = (byte)data.Length;
                    data.CopyTo(frame, 2);
                    stream.Write(frame, 0, frame.Length);
                    int answer = stream.ReadByte();
                    return answer < 0 ? 0 : answer;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
