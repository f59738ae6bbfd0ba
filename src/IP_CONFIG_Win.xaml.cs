/*
 * Window that edits one device's IP address, subnet mask and gateway in twelve text boxes, then
 * sends them to the device over UDP. On load it opens the shared UdpConn on Const.localIp and
 * pre-fills the boxes from the RouterInfo. When the user confirms, CheckData validates the boxes.
 * A background task then sends the frame up to three times, four seconds apart. CopyParam and
 * Cmd.sendParam build that frame on the UI thread. The receive handler sets isSuccess on the first
 * reply that carries MAC_TYPE at offset 10, and that stops the resends. MW is not set here, so the
 * caller must assign it before a reply arrives.
 */
using CommLibrary;
using Lib.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows;

namespace D500point4
{
    /// <summary>
    /// IP_CONFIG_Win.xaml 的交互逻辑
    /// </summary>
    public partial class IP_CONFIG_Win : Window
    {
        public string DEF_WARN = "Warning";
        /// <summary>
        /// Result codes returned by CheckData, which Confirm_Change maps to the language-specific
        /// messages below.
        /// </summary>
        public int EMPTY = 0, OUT_254_RANGE = 1, OUT_255_RANGE = 2, SUCCESS = 3, NOT_IN_127 = 4, NOT_IN_RANGE = 5, MAC_EMPTY = 6, MAC_WARN_INPUT = 7;
        public string ZH_MAC_NOT_EMP = "Mac地址设定必须完整，不能为空！";
        public string EN_MAC_NOT_EMP = "The mac setting must be complete and cannot be empty!";
        public string ZH_MAC_WARN = "Mac地址范围在A-F,0-9之间,且长度为两位数字或者字母组合";
        public string EN_MAC_WARN = "The mac address range is between A-F or 0-9, and the length is two numbers or a combination";
        public string ZH_IP_NOT_EMP = "Ip地址/子网掩码/网关设定地址必须完整，不能有空！";
        public string EN_IP_NOT_EMP = "The IP address/subnet mask/gateway setting address must be complete and cannot be empty!";
        public string ZH_NOT_254 = "Ip地址/网关设定不能超过254！";
        public string EN_NOT_254 = "The IP address/gateway setting cannot exceed 254!";
        public string ZH_NOT_IN_127 = "Ip地址/子网掩码/网关设定不能使用特定的127回环地址！";
        public string EN_NOT_IN_127 = "The IP address/subnet mask/gateway setting cannot use special 127 address !";
        public string ZH_NOT_IN_RANGE = "Ip地址/网关设定可用的范围為：1.0.0.0-223.255.254.254！";
        public string EN_NOT_IN_RANGE = "The IP address/gateway setting can using in range 1.0.0.0-223.255.254.254！";
        public string ZH_NOT_MASK_255 = "子网掩码设定不能超过255！";
        public string EN_NOT_MASK_255 = "The subnet mask setting cannot exceed 255!";
        public string ZH_SELECT_ONE = "没有选中机器设备IP,请先从列表中选择一台!";
        public string EN_SELECT_ONE = "Please select the device from the list first !";
        public string ZH_SUB_SUCCESS = "设 置 成 功 ！";
        public string EN_SUB_SUCCESS = "Setting Success !";
        public string ZH_SUB_FAIL = "设 置 不 成 功 , 请 检 查 并 重 试 ！";
        public string EN_SUB_FAIL = "Setting Fail , please check and try again !";

        /// <summary>
        /// Filled in Window_Loaded from tb_1 to tb_12. Indexes 0-3 hold the IP, 4-7 the mask and
        /// 8-11 the gateway, and each box's Tag holds its index.
        /// </summary>
        public List<TextBox> tbList = new List<TextBox>();

        public MainWindow MW;
        public RouterInfo RI;
        public int checkResult = 0;
        /// <summary>
        /// Written by the receive handler and read by the send task between attempts. The task
        /// resets it to false after its loop ends.
        /// </summary>
        private bool isSuccess = false;

        private UdpConn udp;
        private Cmd cmd;

        /// <summary>
        /// Each attempt is followed by a 4-second sleep, so an unanswered change takes about 12
        /// seconds before failure is reported.
        /// </summary>
        private int sendCount = 3;

        public IP_CONFIG_Win(RouterInfo Ri)
        {
            InitializeComponent();
            this.RI = Ri;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cmd = Cmd.getInstance();

            udp = UdpConn.getInstance();
            // The socket is initialised with the local IP before StartConnect. The handler is
            // detached again in Window_Closed.
            udp.init(Const.localIp);
            udp.StartConnect();
            udp.onReceiveEvent += OnReceiveDanteEvent;

            string tbName = "";
            for (int i = 0; i < 12; i++)
            {
                tbName = string.Format("tb_{0}",i+1);
                // FindName must resolve every name from tb_1 to tb_12. A missing box gives null,
                // and the next line then throws.
                TextBox tb = (TextBox)this.FindName(tbName);
                tb.KeyDown += BoxKeyDown;
                tb.PreviewTextInput += PreiewTextInput_Event;
                tb.Tag = i;
                tbList.Add(tb);
            }
            // FreshAutoParam writes into tbList, so it must run after the loop has filled the
            // list.
            tbCurIp.Text = RI.RouterAddr;
            FreshAutoParam(RI);
        }

        private void OnReceiveDanteEvent(string ip, byte[] datas, EventArgs e)
        {
            UdpConn.printAryByte("接收的命令===", datas);

            //188 == 修改返回的协议编码
            if (datas[10] == Cmd.MAC_TYPE)
            {
                // Only the first matching reply acts, so duplicate replies do not refresh or close
                // the window twice.
                if (isSuccess) return;

                isSuccess = true;

                // The window and MW are touched only through the Dispatcher, so they run on the UI
                // thread whatever thread raised the receive event.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MW.Refresh();

                    AlertWindow.show("IP Changed Successfully");

                    Close();
                }));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The handler is detached before the shared socket closes, so later packets no longer
            // reach this window.
            udp.onReceiveEvent -= OnReceiveDanteEvent;
            udp.closeSocket();
        }

        private void BoxKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            int boxIndex = Convert.ToInt16(tb.Tag.ToString());

            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next box. The last box, index 11, keeps focus.
                if (boxIndex < 11)
                {
                    tbList[boxIndex + 1].Focus();
                }
            }
        }

        private void PreiewTextInput_Event(object sender, TextCompositionEventArgs e)
        {
            Regex reg = new Regex(@"[^0-9]+");  //不计算小数位  
            // Typed text that contains any non-digit is swallowed. "12" passes, while "1." or "-"
            // is blocked.
            e.Handled = reg.IsMatch(e.Text);
        }

        //静态IP
        private void Static_IP_RB_Checked(object sender, RoutedEventArgs e)
        {
            // IP_Model becomes IpType in CopyParam. While it is 0, sendParam sends zeros in place
            // of the address fields.
            IP_Model = 1;
        }

        private void Static_IP_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            IP_Model = 0;
        }

        public int IP_Model = 0;


        public void FreshAutoParam(RouterInfo device)
        {
            device.SubMasks = GetAutoMaskIp(device.RouterAddr_Bytes[0]);
            for (int i = 0; i < 4; i++)
            {
                if (i < 4)
                {
                    string str = String.Concat(device.RouterAddr_Bytes[i]);
                    tbList[i].Text = str;
                    tbList[i + 4].Text = String.Concat(device.SubMasks[i]);
                    tbList[i + 8].Text = (i == 3 ? "1" : str);
                }
            }
        }

        public byte[] GetAutoMaskIp(byte ip)
        {
            byte[] masks = null;
            if (ip >= 1 && ip <= 126)
            {
                masks = new byte[4] { 255, 0, 0, 0 };
            }
            else if (ip >= 128 && ip <= 191)
            {
                masks = new byte[4] { 255, 255, 0, 0 };
            }
            else
            {
                masks = new byte[4] { 255, 255, 255, 0 };
            }
            return masks;
        }

        //检查数据
        public int CheckData()
        {
            // Boxes are checked in order and the first failure is returned. An empty gateway box
            // is reported only if every IP and mask box before it passes.
            for (int i = 0; i < tbList.Count(); i++)
            {
                //先进行高位数据检查
                int index = 0;
                // index 0 marks an IP box, 1 a mask box and 2 a gateway box.
                if (i < 4) index = 0;
                else if (i >= 4 && i < 8) index = 1;
                else index = 2;

                string value = tbList[i].Text;
                int parseValue = 0;
                if (string.IsNullOrEmpty(value))
                {
                    return EMPTY;
                }

                // Text that is not a whole number of 0 or more, or is too long for one, counts as
                // out of range.
                if (!int.TryParse(value, out parseValue) || parseValue < 0) parseValue = int.MaxValue;

                //判断IP 和gate
                if ((index == 0 || index == 2))
                {
                    //IP地址 范围的判定
                    if (i == 0 || i == 8)
                    {
                        // The first octet of the IP and of the gateway must be 1 to 223. "224" and
                        // non-numeric text, which becomes int.MaxValue, both give NOT_IN_RANGE.
                        // "127" passes this line and is caught on the next.
                        if (parseValue <= 0 || parseValue > 223) return NOT_IN_RANGE;
                        if (parseValue == 127) return NOT_IN_127;
                    }

                    // Every IP and gateway octet must be 254 or less, while mask octets pass
                    // anywhere from 0 to 255, but for a first mask octet of 127.
                    if (!(parseValue < 255)) return OUT_254_RANGE;
                }
                else if (index == 1)
                {
                    if (i == 4)
                    {
                        if (parseValue == 127) return NOT_IN_127;
                    }
                    // For example, a mask box holding "256" gives OUT_255_RANGE, while "256" in an
                    // IP box gives OUT_254_RANGE.
                    if (parseValue > 255) return OUT_255_RANGE;
                }
            }

            return SUCCESS;
        }

        //复制参数
        public void CopyParam(ref IP_Config_Data device)
        {
            device.DefMacs = RI.RouterMac_Bytes;
            device.SendMacs = RI.RouterMac_Bytes;
            device.IpType = IP_Model;
            for (int i = 0; i < tbList.Count; i++)
            {
                if (i < 4)
                {
                    device.SendIpAddrs[i] = Convert.ToByte(tbList[i].Text);
                }
                else if (i >= 4 && i < 8)
                {
                    device.SubMasks[i - 4] = Convert.ToByte(tbList[i].Text);
                }
                else if (i >= 8 && i < 12)
                {
                    device.Gates[i - 8] = Convert.ToByte(tbList[i].Text);
                }
            }
        }

        /// <summary>
        /// 变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Confirm_Change(object sender, RoutedEventArgs e)
        {
            // The user must agree to the disconnect warning before any validation or sending
            // happens.
            if (AlertWindow.AlertWindowResult.No == AlertWindow.ShowYesNo("", "When changing device IP, it will disconnect, is continue?"))
                return;

            checkResult = CheckData();
            if (checkResult == EMPTY)
            {
                MessageBox.Show(Const.lanType == Const.Chinese ? ZH_IP_NOT_EMP : EN_IP_NOT_EMP, DEF_WARN);
            }
            else if (checkResult == NOT_IN_127)
            {
                MessageBox.Show(Const.lanType == Const.Chinese ? ZH_NOT_IN_127 : EN_NOT_IN_127, DEF_WARN);
            }
            else if (checkResult == NOT_IN_RANGE)
            {
                MessageBox.Show(Const.lanType == Const.Chinese ? ZH_NOT_IN_RANGE : EN_NOT_IN_RANGE, DEF_WARN);
            }
            else if (checkResult == OUT_254_RANGE)
            {
                MessageBox.Show(Const.lanType == Const.Chinese ? ZH_NOT_254 : EN_NOT_254, DEF_WARN);
            }
            else if (checkResult == OUT_255_RANGE)
            {
                MessageBox.Show(Const.lanType == Const.Chinese ? ZH_NOT_MASK_255 : EN_NOT_MASK_255, DEF_WARN);
            }
            else if (checkResult == MAC_EMPTY)
            {
                MessageBox.Show(Const.lanType == Const.Chinese ? ZH_MAC_NOT_EMP : EN_MAC_NOT_EMP, DEF_WARN);
            }
            else if (checkResult == MAC_WARN_INPUT)
            {
                MessageBox.Show(Const.lanType == Const.Chinese ? ZH_MAC_WARN : EN_MAC_WARN, DEF_WARN);
            }
            else
            {
                // The send loop runs in a task so its sleeps do not block the UI. Each frame is
                // built through the Dispatcher because CopyParam reads the TextBoxes.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        for (int i = 0; i < sendCount; i++)
                        {
                            // isSuccess is checked before each attempt. If a reply arrives during
                            // the first sleep, the second pass sees true and breaks, so only one
                            // frame is sent.
                            if (!isSuccess)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    IP_Config_Data ipData = new IP_Config_Data();
                                    CopyParam(ref ipData);
                                    udp.NotifySendThread(cmd.sendParam(ipData));
                                }));
                                //发送命令
                                Thread.Sleep(4000);
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Reached after three attempts with no reply. The flag is then cleared, so
                        // a later confirm starts a new round of three sends.
                        if (!isSuccess)
                        {
                            MessageBox.Show("IP Change Unsuccessfully");
                        }
                        isSuccess = false;

                    }
                    catch (Exception ex)
                    {
                        // Exceptions inside the task are only logged, not shown to the user.
                        ConsoleUtil.Log(ex.StackTrace.ToString());
                    }
                });
            }
        }
    }
}
