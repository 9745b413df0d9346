/*
 * Implements the requesting side of the DICOM upper-layer protocol over TCP. Open sends an
 * A-ASSOCIATE-RQ that proposes every abstract syntax and parses the reply. From it, Open records
 * which presentation contexts were accepted, with their transfer syntaxes, and the largest PDU the
 * peer accepts. Send and Receive then exchange DIMSE command and data sets as P-DATA-TF fragments
 * on those contexts, using the shared stream, the context maps and the message counter. Release or
 * Abort ends the association, and both finish with Close. Open must succeed before Send, Receive
 * or IsAccepted are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Mivotix.Dicom.Data;

namespace Mivotix.Dicom.Scu
{
    /// <summary>
    /// DICOM上层协议（关联、P-DATA、释放、中止）和DIMSE消息的收发
    /// </summary>
    internal class Association
    {
        /// <summary>
        /// Sent in the user-information item as the implementation class UID sub-item.
        /// </summary>
        internal const string ImplementationClassUID = "2.25.183920617724531085925413071604371218177";
        private const string ApplicationContext = "1.2.840.10008.3.1.1.1";
        /// <summary>
        /// Both syntaxes are offered for each abstract syntax, in this order.
        /// </summary>
        private static readonly string[] TransferSyntaxes = { UIDs.ExplicitVRLittleEndian, UIDs.ImplicitVRLittleEndian };

        private TcpClient _tcp;
        private NetworkStream _stream;
        /// <summary>
        /// The largest PDU body this side sends; SendPdv subtracts the 6-byte PDV header from it to
        /// get the fragment size.
        /// </summary>
        private int _sendMax;
        /// <summary>接受的表示上下文ID → 传输语法</summary>
        private Dictionary<int, string> _accepted = new Dictionary<int, string>();
        /// <summary>
        /// Abstract syntax to the odd context ID proposed for it; a duplicate abstract syntax keeps
        /// the later ID.
        /// </summary>
        private Dictionary<string, int> _contextIds = new Dictionary<string, int>();
        /// <summary>
        /// Pre-incremented in Send, so the first message ID is 1.
        /// </summary>
        private int _messageId = 0;

        /// <summary>
        /// 连接并请求关联（每个抽象语法提议Explicit和Implicit VR小端）。拒绝或失败时返回false
        /// </summary>
        internal bool Open(string host, int port, string calledAET, string callingAET, int maxPduLength, params string[] abstractSyntaxes)
        {
            try
            {
                _tcp = new TcpClient();
                IAsyncResult ar = _tcp.BeginConnect(host, port, null, null);
                // Waits at most 10 seconds for the connection; a timeout is thrown and handled by
                // the catch, which closes and returns false.
                if (!ar.AsyncWaitHandle.WaitOne(10000))
                    throw new IOException("connect timeout");
                _tcp.EndConnect(ar);
                _stream = _tcp.GetStream();
                // Each later read gives up after 60 seconds.
                _stream.ReadTimeout = 60000;
                // A maxPduLength of zero or less falls back to 16384.
                int receiveMax = maxPduLength > 0 ? maxPduLength : 16384;

                MemoryStream rq = new MemoryStream();
                // Protocol version 1 in two big-endian bytes, followed by two reserved bytes.
                rq.Write(new byte[] { 0, 1, 0, 0 }, 0, 4);
                rq.Write(AETitle(calledAET), 0, 16);
                rq.Write(AETitle(callingAET), 0, 16);
                // Reserved bytes that bring the fixed header to 4+16+16+32 = 68 bytes; the reply
                // has the same layout, which is why parsing starts at offset 68.
                rq.Write(new byte[32], 0, 32);
                WriteItem(rq, 0x10, Encoding.ASCII.GetBytes(ApplicationContext));
                for (int i = 0; i < abstractSyntaxes.Length; i++)
                {
                    // Context IDs must be odd, so the proposals get 1, 3, 5 and so on.
                    int pcid = 2 * i + 1;
                    _contextIds[abstractSyntaxes[i]] = pcid;
                    MemoryStream pc = new MemoryStream();
                    // The context ID is followed by three reserved bytes.
                    pc.Write(new byte[] { (byte)pcid, 0, 0, 0 }, 0, 4);
                    WriteItem(pc, 0x30, Encoding.ASCII.GetBytes(abstractSyntaxes[i]));
                    foreach (string ts in TransferSyntaxes)
                        WriteItem(pc, 0x40, Encoding.ASCII.GetBytes(ts));
                    WriteItem(rq, 0x20, pc.ToArray());
                }
                MemoryStream ui = new MemoryStream();
                WriteItem(ui, 0x51, BigEndian(receiveMax));
                WriteItem(ui, 0x52, Encoding.ASCII.GetBytes(ImplementationClassUID));
                WriteItem(ui, 0x55, Encoding.ASCII.GetBytes("MIVOTIX"));
                WriteItem(rq, 0x50, ui.ToArray());
                // Type 0x01 is the association request.
                SendPdu(0x01, rq.ToArray());

                byte type;
                byte[] ac = ReadPdu(out type);
                // Only 0x02 (accept) continues; a reject, an abort or any other PDU closes the
                // connection and returns false.
                if (type != 0x02)
                {
                    Close();
                    return false;
                }
                _sendMax = 0;
                for (int p = 68; p + 4 <= ac.Length; )
                {
                    int itemType = ac[p];
                    int len = (ac[p + 2] << 8) | ac[p + 3];
                    // A presentation context item whose result byte is 0 (acceptance). Its
                    // transfer-syntax sub-item starts at p+8, with the length at p+10..p+11 and
                    // the UID from p+12; trailing null and space padding is trimmed.
                    if (itemType == 0x21 && ac[p + 6] == 0 && len >= 8)
                        _accepted[ac[p + 4]] = Encoding.ASCII.GetString(ac, p + 12, (ac[p + 10] << 8) | ac[p + 11]).TrimEnd('\0', ' ');
                    if (itemType == 0x50)
                    {
                        // Walks the user-information sub-items by their own 2-byte lengths,
                        // looking for 0x51 (maximum length).
                        for (int q = p + 4; q + 4 <= p + 4 + len; q += 4 + ((ac[q + 2] << 8) | ac[q + 3]))
                        {
                            if (ac[q] == 0x51)
                                _sendMax = (ac[q + 4] << 24) | (ac[q + 5] << 16) | (ac[q + 6] << 8) | ac[q + 7];
                        }
                    }
                    p += 4 + len;
                }
                // If the peer gave no limit, gave 0, or gave more than this side's own receive
                // size, the own size is used; for example, a peer value of 0 with defaults gives
                // 16384.
                if (_sendMax <= 0 || _sendMax > receiveMax)
                    _sendMax = receiveMax;
                // Accepted at the protocol level but with no usable context, so the association is
                // aborted.
                if (_accepted.Count == 0)
                {
                    Abort();
                    return false;
                }
                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

        internal bool IsAccepted(string abstractSyntax)
        {
            int pcid;
            // False both for a syntax that was never proposed and for one the peer rejected.
            return _contextIds.TryGetValue(abstractSyntax, out pcid) && _accepted.ContainsKey(pcid);
        }

        private static byte[] AETitle(string aet)
        {
            // Null becomes empty; the title is space-padded to 16 characters and longer titles are
            // cut to 16.
            return Encoding.ASCII.GetBytes((aet ?? "").PadRight(16).Substring(0, 16));
        }

        private static byte[] BigEndian(int v)
        {
            return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        private static void WriteItem(Stream s, int type, byte[] value)
        {
            // Item layout: type, one reserved zero, a 2-byte big-endian length, then the value.
            s.WriteByte((byte)type);
            s.WriteByte(0);
            s.WriteByte((byte)(value.Length >> 8));
            s.WriteByte((byte)value.Length);
            s.Write(value, 0, value.Length);
        }

        private void SendPdu(byte type, byte[] body)
        {
            byte[] h = new byte[6];
            h[0] = type;
            // The PDU header is type, one reserved byte, then a 4-byte big-endian body length.
            Array.Copy(BigEndian(body.Length), 0, h, 2, 4);
            _stream.Write(h, 0, 6);
            _stream.Write(body, 0, body.Length);
        }

        private void ReadFully(byte[] buf)
        {
            int n = 0;
            while (n < buf.Length)
            {
                // Read may return fewer bytes than asked, so the loop repeats; a 0 result means
                // the peer closed the connection.
                int r = _stream.Read(buf, n, buf.Length - n);
                if (r <= 0)
                    throw new IOException("association closed by peer");
                n += r;
            }
        }

        private byte[] ReadPdu(out byte type)
        {
            byte[] h = new byte[6];
            ReadFully(h);
            type = h[0];
            // The body length is taken from the 4-byte big-endian field, and exactly that many
            // bytes are then read.
            int len = (h[2] << 24) | (h[3] << 16) | (h[4] << 8) | h[5];
            byte[] body = new byte[len];
            ReadFully(body);
            return body;
        }

        /// <summary>
        /// 命令集（Implicit VR小端，带组长度）和数据集（接受的传输语法）分片后以P-DATA-TF发送
        /// </summary>
        internal int Send(string abstractSyntax, Dataset command, Dataset data)
        {
            // Throws KeyNotFoundException if this abstract syntax was not proposed in Open.
            int pcid = _contextIds[abstractSyntax];
            command.PutUS(0x00000110, ++_messageId);
            // 0x0101 in the data set type field means no data set follows; 0x0102 marks that one
            // does.
            command.PutUS(0x00000800, data != null ? 0x0102 : 0x0101);
            // The old group length is dropped before the length is computed and written again as
            // (0000,0000).
            command.Remove(0x00000000);
            command.PutUL(0x00000000, command.CalcLength(DcmDecodeParam.ValueOf(UIDs.ImplicitVRLittleEndian)));
            // The command set always uses implicit VR little endian, whatever the context's
            // accepted syntax.
            SendPdv(pcid, Encode(command, UIDs.ImplicitVRLittleEndian), true);
            if (data != null)
                SendPdv(pcid, Encode(data, _accepted[pcid]), false);
            // Callers can use the returned ID to match the response to this request.
            return _messageId;
        }

        private static byte[] Encode(Dataset ds, string ts)
        {
            MemoryStream ms = new MemoryStream();
            Dataset.Write(ms, ds, DcmDecodeParam.ValueOf(ts));
            return ms.ToArray();
        }

        private void SendPdv(int pcid, byte[] value, bool isCommand)
        {
            int max = _sendMax - 6;
            int pos = 0;
            do
            {
                // Each PDU carries one PDV. For example, with _sendMax 16384 (16378 per fragment),
                // 40000 bytes go out as 16378, 16378 and 7244, and only the third has the last bit
                // set.
                int n = Math.Min(max, value.Length - pos);
                bool last = pos + n == value.Length;
                MemoryStream pdu = new MemoryStream();
                // The PDV length counts the context ID byte and the control byte, hence n+2.
                pdu.Write(BigEndian(n + 2), 0, 4);
                pdu.WriteByte((byte)pcid);
                // Bit 0 marks command rather than data; bit 1 marks the last fragment.
                pdu.WriteByte((byte)((isCommand ? 1 : 0) | (last ? 2 : 0)));
                pdu.Write(value, pos, n);
                SendPdu(0x04, pdu.ToArray());
                pos += n;
            }
            while (pos < value.Length);
        }

        /// <summary>
        /// 接收一条DIMSE消息（命令集和可能的数据集）
        /// </summary>
        internal Dataset Receive(out Dataset data)
        {
            MemoryStream cmd = new MemoryStream();
            MemoryStream dat = new MemoryStream();
            Dataset command = null;
            int pcid = 0;
            data = null;
            while (true)
            {
                byte type;
                byte[] pdu = ReadPdu(out type);
                // A release request, an abort or any other non-data PDU from the peer ends the
                // wait with an IOException.
                if (type != 0x04)
                    throw new IOException("unexpected PDU " + type);
                // One PDU may hold several PDVs; fragments are appended to the command buffer or
                // the data buffer according to bit 0.
                for (int p = 0; p + 6 <= pdu.Length; )
                {
                    int len = (pdu[p] << 24) | (pdu[p + 1] << 16) | (pdu[p + 2] << 8) | pdu[p + 3];
                    pcid = pdu[p + 4];
                    int control = pdu[p + 5];
                    MemoryStream target = (control & 1) != 0 ? cmd : dat;
                    target.Write(pdu, p + 6, len - 2);
                    if ((control & 3) == 3)
                    {
                        command = Decode(cmd.ToArray(), UIDs.ImplicitVRLittleEndian);
                        // When the command set is complete, the message ends here if the command
                        // says no data set follows; a missing field is read as 0x0101.
                        if (command.GetInt(0x00000800, 0x0101) == 0x0101)
                            return command;
                    }
                    else if ((control & 3) == 2)
                    {
                        // The data set is decoded with the transfer syntax accepted for the
                        // context ID of its last fragment.
                        data = Decode(dat.ToArray(), _accepted[pcid]);
                        if (command != null)
                            return command;
                    }
                    p += 4 + len;
                }
            }
        }

        private static Dataset Decode(byte[] value, string ts)
        {
            Dataset ds = new Dataset();
            ds.ReadFile(new MemoryStream(value), DcmDecodeParam.ValueOf(ts), 0);
            return ds;
        }

        /// <summary>
        /// A-RELEASE请求，等待应答后关闭
        /// </summary>
        internal void Release()
        {
            try
            {
                // Type 0x05 is the release request, with a body of four reserved bytes.
                SendPdu(0x05, new byte[4]);
                byte type;
                // Waits for one PDU of any type as the reply; errors are ignored and the
                // connection is closed either way.
                ReadPdu(out type);
            }
            catch
            {
            }
            Close();
        }

        internal void Abort()
        {
            try
            {
                // Type 0x07 is an abort; it is sent without waiting for a reply.
                SendPdu(0x07, new byte[4]);
            }
            catch
            {
            }
            Close();
        }

        private void Close()
        {
            if (_tcp != null)
                _tcp.Close();
            // Both fields are nulled, so calling Close again does nothing.
            _tcp = null;
            _stream = null;
        }
    }
}
