/*
 * Runs the ECHONET Lite exchange over UDP multicast. Start binds one local IPv4 address, joins the
 * multicast group and starts a receive thread, and Term shuts them down. SendFrame allows only one
 * outstanding unicast request per address and object. Later requests for the same pair wait in
 * _ready and are sent by updateList once the earlier request is answered or times out. The receive
 * loop builds the device list from search replies and passes other replies and notifications to
 * the matching Enl. _sent and _ready are shared between callers and the receive thread under
 * _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace AiryRemocon.Models
{
    public sealed class Controller
    {
        //------------------------------------------
        // コールバック登録
        //------------------------------------------
        public delegate void ControllerRecvCb(EnlFrame frame);

        //------------------------------------------
        // コントローラ
        //------------------------------------------
        private static Controller _instance = new Controller();
        public static Controller Instance { get { return _instance; } }

        //------------------------------------------
        // 機器リスト
        //------------------------------------------
        public static bool Initted;
        /// <summary>
        /// Items are added only in recvFunc, on the receive thread.
        /// </summary>
        private static List<Enl> _devs = new List<Enl>();

        //------------------------------------------
        // ネットワーク
        //------------------------------------------
        private static ControllerRecvCb _recvCb;
        /// <summary>
        /// Started once in Start, and it runs until _online is cleared or the socket is closed.
        /// </summary>
        private static Thread _recvThread;
        private static UdpClient _udpClient;
        private static Boolean _online;
        /// <summary>
        /// Guards _ready and _sent, which both SendFrame callers and the receive thread change.
        /// </summary>
        private static object _lock = new object();

        //------------------------------------------
        // 送信コントロール
        //------------------------------------------
        private static List<EnlFrame> _ready = new List<EnlFrame>();
        /// <summary>
        /// _sent holds unicast frames that are waiting for a reply or for RECV_TIMEOUT; _ready
        /// holds frames that are held back because a request to the same Ip and Deoj is still in
        /// _sent.
        /// </summary>
        private static List<EnlFrame> _sent = new List<EnlFrame>();

        //------------------------------------------
        // 開始
        //------------------------------------------
        public static void Start(int nidx)
        {
            // Returns without doing anything when nidx is outside the list, for example index 2
            // with only two addresses; _ownIP then stays null, so SendFrame drops every frame.
            var ipList = GetNetIf();
            if (ipList.Count() <= nidx) return;

            _ownIP = ipList[nidx];
            _udpClient = new UdpClient(AddressFamily.InterNetwork);
            IPAddress group = IPAddress.Parse(Enl.IPV4_MULTICAST);

            // Binding to the chosen address on port 3610 limits traffic to that one interface, and
            // the multicast join uses the same interface.
            _udpClient.Client.Bind(new IPEndPoint(IPAddress.Parse(_ownIP), Enl.PORT));  // _ownIP
            _udpClient.JoinMulticastGroup(group, IPAddress.Parse(_ownIP));
            // With loopback on, the socket also receives its own multicast frames; recvFunc drops
            // them by comparing the source with _ownIP.
            _udpClient.MulticastLoopback = true;

            _recvThread = new Thread(new ThreadStart(recvFunc));
            _recvThread.Start();
            // Initted becomes true only after the socket and thread are running, so it stays false
            // when nidx is out of range.
            Initted = true;
        }

        //------------------------------------------
        // 終了
        //------------------------------------------
        public static void Term()
        {
            // Closing the socket makes a blocked Receive throw, and recvFunc ends on that
            // exception; clearing _online stops the loop at its next check.
            _udpClient?.Close();
            _online = false;
        }

        //---------------------------------------------
        // ネットワークIPを取得する
        //---------------------------------------------
        public static List<string> GetNetIf()
        {
            // Gathers the unicast addresses of every interface that is up, in the order the system
            // reports them; Start's nidx indexes the filtered list built from them.
            IEnumerable<IPAddress> addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .SelectMany(x => x.GetIPProperties().UnicastAddresses
                .Select(y => y.Address));
            if (addresses == null) return null;

            List<string> ipList = new List<string>();
            foreach (IPAddress ip in addresses)
            {
                if ((ip.AddressFamily != AddressFamily.InterNetworkV6) && (!ip.ToString().Equals("127.0.0.1")))
                {
                    ipList.Add(ip.ToString());
                }
            }

            return ipList;
        }

        //---------------------------------------------
        // MACアドレスを取得する
        //---------------------------------------------
        public static PhysicalAddress GetMacAddress(string addr)
        {
            // Returns the MAC address of the first up interface that owns addr, or null when no
            // interface has it.
            IEnumerable<NetworkInterface> Interfaces = NetworkInterface.GetAllNetworkInterfaces().
                Where(x => x.OperationalStatus == OperationalStatus.Up);

            if (Interfaces == null || Interfaces.Count() <= 0) return null;

            PhysicalAddress physicalAddress = null;

            foreach (NetworkInterface i in Interfaces)
            {
                foreach (UnicastIPAddressInformation ip in i.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.ToString().Equals(addr))
                    {
                        physicalAddress = i.GetPhysicalAddress();
                        break;
                    }
                }
                if (physicalAddress != null) break;
            }

            return physicalAddress;
        }

        //------------------------------------------
        // 機器検索
        //------------------------------------------
        public static void Search(string ip = null)
        {
            // Sends a Get to object 0x0EF001, which is the EOJ_NODE class with instance byte 01,
            // asking for the instance list and then the identification number; recvFunc recognises
            // the reply only when these two properties come back in this order.
            EnlFrame frame = new EnlFrame(ip, 0x0EF001, Enl.ESV_Get);
            frame.Epc.Add(new EnlEpc(Enl.EPC_NODE_MYNODE_INST_LIST_S));
            frame.Epc.Add(new EnlEpc(Enl.EPC_NODE_NODE_IDENTIFICATION_NUMBER));
            // With a null ip the frame is multicast and is never put in _sent, because updateList
            // matches replies only against requests that have an address.
            SendFrame(frame);
        }

        //------------------------------------------
        // 送信
        //------------------------------------------
        public static void SendFrame(EnlFrame frame)
        {
            // Frames are dropped when Start has not set _ownIP or when frame.Send is false.
            if ((_ownIP != null) && (frame.Send))
            {
                lock (_lock)
                {
                    // Any tracked request to the same address and destination object blocks this
                    // one; for a multicast frame frame.Ip is null, so nothing matches.
                    var chk = _sent.Where(s => (s.Ip.Equals(frame.Ip) && (s.Deoj == frame.Deoj)));
                    if (0 < chk.Count())
                    {
                        if (frame.Ip != null)
                        {
                            _ready.Add(frame);
                        }
                        return;
                    }
                    else
                    {
                        // A unicast frame is tracked only if sendReq reports a positive byte
                        // count; sendReq returns -1 on failure, so a failed send is neither
                        // tracked nor queued.
                        if ((0 < sendReq(frame)) && (frame.Ip != null))
                        {
                            _sent.Add(frame);
                        }
                    }
                }
            }
        }

        //------------------------------------------
        // デバッグ表示
        //------------------------------------------
        public static void Show()
        {
            foreach (var dev in _devs)
            {
                System.Diagnostics.Debug.WriteLine(dev.Show());
            }
            lock (_lock)
            {
                foreach (var r in _ready)
                {
                    System.Diagnostics.Debug.WriteLine(r.Show());
                }
                foreach (var s in _sent)
                {
                    System.Diagnostics.Debug.WriteLine(s.Show());
                }
            }
        }


        //******************************************
        // 内部処理
        //******************************************
        //------------------------------------------
        // リクエスト送信
        //------------------------------------------
        private static int sendReq(EnlFrame frame)
        {
            // A null Ip sends to the multicast group instead of one node.
            IPEndPoint remoteEp = new IPEndPoint(IPAddress.Parse((frame.Ip != null) ? frame.Ip : Enl.IPV4_MULTICAST), Enl.PORT);
            byte[] data = frame.GetData();
            int sendLen = -1;
            // The stamp is set before sending, so a frame counts toward RECV_TIMEOUT from this
            // moment even if the send throws.
            frame.Stamp = getStamp();
            try
            {
                sendLen = _udpClient.Send(data, data.Length, remoteEp);
            }
            catch(Exception e)
            {
            }
            return sendLen;
        }

        //------------------------------------------
        // リスト更新
        //------------------------------------------
        private static void updateList(EnlFrame frame=null)
        {
            // Given a received frame, it retires the request in _sent that the frame answers;
            // given none, it retires a request older than RECV_TIMEOUT. Each retirement sends the
            // first request waiting in _ready for the same address and object. It repeats while a
            // request was retired, so one timer pass can clear several stale entries.
            EnlFrame req;
            do
            {
                req = null;
                lock (_lock)
                {
                    if (frame != null)
                    {
                        // A reply matches when its sender address equals the request's Ip, its
                        // source object equals the request's destination object, and the Tid is
                        // the same.
                        req = _sent.Where(s => ((s.Ip != null) && (s.Ip.Equals(frame.Ip)) && (s.Deoj == frame.Seoj) && (s.Tid == frame.Tid))).FirstOrDefault();
                        // When a SetC is answered with Set_Res, the stored request is relabelled
                        // INF and passed to the device; Enl.RecvCb handles only Get_Res, Get_SNA
                        // and INF, so without the relabel the written values would not be applied.
                        if((req != null) && (frame.Esv == Enl.ESV_Set_Res) && (req.Esv == Enl.ESV_SetC))
                        {
                            foreach (var d in _devs)
                            {
                                if (d.Ip.Equals(req.Ip) && (d.Eoj == req.Deoj))
                                {
                                    req.Esv = Enl.ESV_INF;
                                    d.RecvCb(req);
                                }
                            }
                        }
                    }
                    else
                    {
                        int now = getStamp();
                        // Stamps are in seconds, so a request stamped 100 expires at the first
                        // check where now is 121 or more.
                        req = _sent.Where(s => ((s.Stamp + Enl.RECV_TIMEOUT) < now)).FirstOrDefault();
                    }
                    if (req != null)
                    {
                        _sent.Remove(req);
                        var chk = _ready.Where(s => ((s.Ip != null) && (s.Ip.Equals(req.Ip) && (s.Deoj == req.Deoj)))).FirstOrDefault();
                        if(chk != null)
                        {
                            _ready.Remove(chk);
                            // If the resend fails, the waiting frame is now in neither list and is
                            // dropped.
                            if (0 < sendReq(chk))
                            {
                                _sent.Add(chk);
                            }
                        }
                    }

                }
            } while (req != null);
        }

        //------------------------------------------
        // 受信
        //------------------------------------------
        private static void recvFunc()
        {
            // The one-second timeout wakes the loop each second, so updateList can expire requests
            // and _online is checked even when nothing arrives.
            _udpClient.Client.ReceiveTimeout = 1000;
            _online = true;
            while(_online)
            {
                Byte[] receiveBytes = null;
                IPEndPoint iPEndPoint = null;
                try
                {
                    receiveBytes = _udpClient.Receive(ref iPEndPoint);
                }
                catch (SocketException e)
                {
                    // A timeout is normal and the loop continues; any other socket error ends the
                    // receive thread.
                    if (e.SocketErrorCode == SocketError.TimedOut)   // タイムアウト
                    {
                    }
                    else break;
                }
                catch (ObjectDisposedException)   // Term で閉じた
                {
                    break;
                }
                finally
                {
                    // リスト更新
                    updateList();
                }
                // Drops packets that come from this host's own address, which multicast loopback
                // would otherwise deliver.
                if ((receiveBytes != null) && (iPEndPoint != null) && (!_ownIP.Equals(iPEndPoint.Address.ToString())))
                {
                    EnlFrame frame = new EnlFrame(iPEndPoint.Address.ToString(), receiveBytes);
                    frame.Stamp = getStamp();

                    // 受信データ解読
                    updateList(frame);
                    // A search reply is recognised from the node object, with exactly the two
                    // properties Search asked for, in the same order.
                    if ((frame.Esv == Enl.ESV_Get_Res) && (frame.Seoj == 0x0EF001)
                        && (frame.Epc.Count == 2)
                         && (frame.Epc[0].Epc == Enl.EPC_NODE_MYNODE_INST_LIST_S) && (frame.Epc[1].Epc == Enl.EPC_NODE_NODE_IDENTIFICATION_NUMBER))
                    {
                        string eid = BitConv.Dump(frame.Epc[1].Edt);
                        byte[] instList = frame.Epc[0].Edt;
                        // The instance list is a count byte followed by 3-byte EOJs, and the count
                        // is capped to the bytes present; for example 7 bytes with a count of 3
                        // gives min(3, 6/3) = 2 entries.
                        int num = ((instList != null) && (0 < instList.Length)) ? Math.Min(instList[0], (instList.Length - 1) / 3) : 0;
                        for (int i = 0; i < num; i++)
                        {
                            uint eoj = BitConv.Read24(frame.Epc[0].Edt, 1 + (i * 3));
                            // Duplicates are matched by EOJ and node id, not by address, so a node
                            // that answers again is not added twice and keeps its first Ip.
                            int find = _devs.Where(d => (d.Eoj == eoj && d.Id.Equals(eid))).Count();
                            if (find == 0)
                            {
                                // Creating the Enl immediately sends its own Get for location,
                                // maker and product, and the reply comes back through the branch
                                // below.
                                Enl enl = new Enl(frame.Ip, eid, eoj);
                                _devs.Add(enl);
                            }
                        }
                    }
                    else if ((frame.Esv == Enl.ESV_Get_Res) || (frame.Esv == Enl.ESV_INF))
                    {
                        // Get_Res and INF frames go to each device whose Ip and Eoj match the
                        // sender; Get_SNA frames are not forwarded, and other service codes have
                        // effect only through updateList.
                        foreach (var d in _devs)
                        {
                            if (d.Ip.Equals(frame.Ip) && (d.Eoj == frame.Seoj))
                            {
                                d.RecvCb(frame);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns whole seconds since the Unix epoch as an int, the same unit as RECV_TIMEOUT.
        /// </summary>
        private static int getStamp()
        {
            return (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }


        private static string _ownIP = null;
        private static Boolean _debug = false;
    }
}
