/*
 * Lets the user pick a delay as an integer position from 0 to 3000, each step worth 0.0208 ms,
 * through a slider, a spinner with an editable text box, the mouse wheel and a drop-down list. The
 * control shows that delay in milliseconds and as the distance sound travels in that time, in
 * metres and feet. Each position input ends in mySliderValueChanged, which stores the position in
 * the delayPosvalue dependency property and raises onDelayControlValueChangedEvent. The bypass
 * switch sets delayByPas and raises the same event. The readouts are rewritten only when
 * updateDelayPosValue or refreshControl runs, and each formatting call reads the current
 * temperature from the shared Data instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lib.Controls;
namespace D500point4
{
    /// <summary>
    /// DelayControl.xaml 的交互逻辑
    /// </summary>
    public partial class DelayControl : UserControl
    {
        public DelayControl()
        {
            InitializeComponent();
            // One entry per position, 0 to 3000; entry i is the delay in ms, e.g. position 100 is
            // 2.08 ms. Text typed into the spinner box is looked up in this table to get a
            // position.
            msList = new double[MAX_DELAY_POS + 1];
            for (int i = 0; i <= MAX_DELAY_POS; i++)
            {
                msList[i] = i * DELAY_CONST_MS;
            }
            // Slider drags and spinner clicks both reach mySliderValueChanged. The text box
            // handlers form a cycle: double-click to edit, Enter to commit, lost focus to relock.
            // The box starts read-only so that only this cycle lets typed text through the filter.
            dslider.onSliderMouseMoveEvent += new CSlider.sliderMouseMove(mySliderValueChanged);
            edmS.onSpinValueClickChangeEvent += new SpinnerControl.spinValueClickChange(spinnerChanged);
            text_edmS.MouseDoubleClick += Spinner_MouseDoubleClick;
            text_edmS.PreviewKeyDown += Text_Preview_KeyDown;
            text_edmS.TextChanged += Text_TextChanged;
            text_edmS.LostFocus += TextBox_LostFocus;
            text_edmS.IsReadOnly = true;
            // Must be assigned before the loop below, because caculateDelayStr reads
            // data.temperature.
            data = Data.getInstance();
            #region 生成所需延时的字符串数组和这些字符串数组所要对应的数值数组生成
            List<string> strList = new List<string>();
            List<double> doubleList = new List<double>();
            // Runs to MAX_DELAY_POS inclusive, so the drop-down has 3001 entries, index equal to
            // position, as msList has.
            for (int j = 0; j <= MAX_DELAY_POS; j++)
            {
                // Unit 0 gives the bare millisecond text. The same text is parsed back, so each
                // numeric entry equals exactly what its label shows, truncation included.
                strList.Add(caculateDelayStr(j, 0) + "ms");
                doubleList.Add(Double.Parse(caculateDelayStr(j, 0)));
            }
            Delay_Textbox_UD_V1.ItemsSource = strList.ToArray();
            Delay_Textbox_UD_V1.Double_ItemsSource = doubleList.ToArray();
            #endregion
        }
        #region 自定义公共event事件和属性字串
        /// <summary>
        /// 声明自定义事件的委托（自定义类型）
        /// </summary>
        /// <param name="sender"></param>
        public delegate void delayControlValueChanged(Object sender);
        /// <summary>
        /// 声明为当前控件加入滑动事件
        /// </summary>
        public event delayControlValueChanged onDelayControlValueChangedEvent;

        /// <summary>
        /// 定义延时常量
        /// </summary>
        public const double DELAY_CONST_MS = 0.0208;
        /// <summary>
        /// 定义最大延时
        /// </summary>
        public const int MAX_DELAY = 65342;
        #region 定义依赖属性
        /// <summary>
        /// 声明依赖属性（延时开关）
        /// </summary>
        public static readonly DependencyProperty delayByPasProperty = DependencyProperty.Register("delayByPas", typeof(byte), typeof(DelayControl), new PropertyMetadata(defalutBypas));
        /// <summary>
        /// 声明依赖属性（最大延时）
        /// </summary>
        public static readonly DependencyProperty DelayMaxProperty = DependencyProperty.Register("DelayMax", typeof(int), typeof(DelayControl),
                                                                                new FrameworkPropertyMetadata(MAX_DELAY, FrameworkPropertyMetadataOptions.None,
                                                                                      new PropertyChangedCallback(onDelayMaxChange)));
        /// <summary>
        /// 声明依赖属性(delay位置属性)
        /// </summary>
        public static readonly DependencyProperty delayPosProperty = DependencyProperty.Register("delayPosvalue", typeof(int), typeof(DelayControl), new PropertyMetadata(default(int)));
        #endregion
        /// <summary>
        /// 定义总的延时旁路开关
        /// </summary>
        public byte delayByPas
        {
            set 
            { 
                this.SetValue(delayByPasProperty,value); 
            }
            get 
            { 
                return (byte)this.GetValue(delayByPasProperty); 
            }
        }
        /// <summary>
        /// 定义最大延时
        /// </summary>
        public int DelayMax
        {
            set
            {
                this.SetValue(DelayMaxProperty, value);
            }
            get
            {
                return (int)this.GetValue(DelayMaxProperty);
            }
        }
        /// <summary>
        /// 定义延时位置属性
        /// </summary>
        public int delayPosvalue
        {
            set
            { 
                this.SetValue(delayPosProperty, value);
            }
            get
            {
                return (int)this.GetValue(delayPosProperty);
            }
        }

        #endregion
        #region 定义变量
        private List<CheckBox> checkboxs = new List<CheckBox>();
        const byte defalutBypas = 0;
        /// <summary>
        /// Highest position reachable by the wheel and by the lookup tables: 3000 × 0.0208 ms =
        /// 62.4 ms.
        /// </summary>
        const int MAX_DELAY_POS = 3000;
        /// <summary>
        /// Wheel step in positions: 60 × 0.0208 ms = 1.248 ms per notch.
        /// </summary>
        const int DELAY_POS_FACTOR = 60;
        double[] msList = null;//迎合链接框，用下标
        private Data data;
        /// <summary>
        /// Overwritten from data on every caculateDelayStr call, so the distance text follows the
        /// latest temperature.
        /// </summary>
        private double temperature = 0;
        #endregion

        /// <summary>
        /// 输入值转换
        /// </summary>
        /// <param name="str"></param>
        /// <param name="Index"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        private int StrToInt(string str, int Index, double[] table)
        {
            double value;
            // Text that parses as a number is mapped to a position by searching table. Anything
            // else returns the caller's current Index. For example, the untouched readout
            // "2.080ms" fails to parse, so the position is kept.
            if (Double.TryParse(str, out value))
            {
                return HalfSearcher.search(table, table.Length, value);
            }
            else
            {
                return Index;
            }
        }
        /// <summary>
        /// 把string类型转换为double类型
        /// </summary>
        /// <param name="vs"></param>
        /// <returns></returns>
        private double[] StrTodouble(string[] vs)
        {
            double[] values = new double[vs.Length];
            for (int i = 0; i < vs.Length; i++)
            {
                double value;
                string str = vs[i];
                // Falls back in two steps. First it drops two trailing characters, so "2.08ms"
                // becomes 2.08. If that still fails, it drops one more character and multiplies by
                // 1000. If the last parse also fails, TryParse has set value to 0. An unparseable
                // string shorter than two characters makes Remove throw.
                if (!Double.TryParse(str, out value))
                {
                    str = vs[i].Remove(vs[i].Length - 2, 2);
                    if (!Double.TryParse(str, out value))
                    {
                        str = str.Remove(str.Length - 1, 1);
                        Double.TryParse(str, out value);
                        value = value * 1000;
                    }
                }
                values[i] = value;
            }
            return values;
        }

        public String caculateDelayStr(int xdelay, byte unit)
        {
            temperature = data.temperature;
            double DelayCur = DELAY_CONST_MS * xdelay;
            if (unit == 0)
            {
                //不需要计算距离
            }
            else if (unit == 1)//计算是自然距离
            {
                // 331.3 + 0.606·T is the speed of sound in air in m/s at T °C, so seconds times
                // that speed gives metres. For example, 62.4 ms at 15.5 °C gives 0.0624 × 340.693
                // ≈ 21.26 m.
                DelayCur =  (DelayCur / 1000) * (331.3 + 0.606 * temperature);
            }
            else if (unit == 2)//计算英尺距离
            {
                DelayCur = (DelayCur / 1000) * (331.3 + 0.606 * temperature);
                // Metres to feet: 21.259 m becomes about 69.747 ft, which show truncates to 69.74.
                DelayCur = DelayCur * 3.2808;

            }
            return show(DelayCur);
        }
        /// <summary>
        /// 界面刷新
        /// </summary>
        public void refreshControl()
        {
            updateDelayPosValue();
        }
        /// <summary>
        /// 根据延时旁路开关的变化指示灯的点亮
        /// </summary>
        public void updateDelayPosValue()
        {
            // Pushes the stored position to every view: the drop-down, the slider, the spinner and
            // its text box, and the metre and foot readouts. Text_TextChanged only filters
            // editable boxes, so this unparseable "ms" text survives while the box is read-only.
            int delay = this.delayPosvalue;
            Delay_Textbox_UD_V1.Show_Num = delay;
            this.dslider.Posvalue = delay;//开关刚打开时，要下发给20kA主板的初始值和界面上显示的值要一样
            this.edmS.valueTxt =  caculateDelayStr(delay, 0)+"ms";
            this.text_edmS.Text = edmS.valueTxt;
            this.edM.Text = caculateDelayStr(delay, 1)+"m";
            this.edFt.Text = caculateDelayStr(delay, 2)+"ft";
        }
        /// <summary>
        /// 检测依赖属性DelayMax的依赖属性值是否改变，若改变，便调用这个方法。
        ///对控件改变操作
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        private static void onDelayMaxChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DelayControl ctrl = obj as DelayControl;
            if (ctrl != null)
            {
                // WPF calls this only when the effective value changes, so re-setting the same
                // value does not recurse. The default MAX_DELAY never reaches the slider through
                // this path.
                ctrl.DelayMax = (Int32)args.NewValue;
                ctrl.dslider.Maximum = (Int32)args.NewValue;
            }
        }
        /// <summary>
        /// 当鼠标进入Delay_Border的view范围时触发的相应的界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// 当鼠标移开Delay_Border时，出现的界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// 总的延时开关控制，当延时开关被点开时，要总延时为0
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void delayPowerBtn_Click(Object sender, RoutedEventArgs e)
        {
            CSwitcher cs = sender as CSwitcher;
            // A selected switch means the delay is active (bypass 0), and an unselected switch
            // means bypassed (1). Listeners get the same event as for position changes and must
            // read delayByPas to tell the two apart.
            if (cs.IsSelected)
            {
                this.delayByPas = 0;
            }
            else
            {
                this.delayByPas = 1;
            }
            if (onDelayControlValueChangedEvent != null)
            {
                onDelayControlValueChangedEvent(this);
            }
        }
        /// <summary>
        /// 鼠标滚轮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dslider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the sign of Delta counts. Any upward turn adds 60 positions, and zero or
            // negative subtracts 60. Results are clamped to 0..3000; for example, 2980 up gives
            // 3040, which becomes 3000.
            if (e.Delta > 0)
            {
                int newValue = delayPosvalue + DELAY_POS_FACTOR;
                if (newValue <= MAX_DELAY_POS)
                {
                    mySliderValueChanged(this.dslider, newValue, e);
                }
                else
                {
                    mySliderValueChanged(this.dslider, MAX_DELAY_POS, e);
                }
            }
            else
            {
                int newValue = delayPosvalue - DELAY_POS_FACTOR;
                if (newValue >= 0)
                {
                    mySliderValueChanged(this.dslider, newValue, e);
                }
                else
                {
                    mySliderValueChanged(this.dslider, 0, e);
                }
            }
        }
     
        /// <summary>
        /// 滑动触发改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="newPos"></param>
        /// <param name="e"></param>
        private void mySliderValueChanged(object sender, int newPos, System.EventArgs e)
        {
            // Stores the position and notifies listeners, but does not refresh the ms, m or ft
            // text; that is left to updateDelayPosValue.
            this.edmS.Value = newPos;
            delayPosvalue = newPos;

            if (onDelayControlValueChangedEvent != null)
            {
                onDelayControlValueChangedEvent(this);
            }
        }
        /// <summary>
        /// 约定显示规则
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string show(double value)
        {
            int[] num = new int[4];
            int index = 1;//小数点位置控制
            // Scales the value so that four digits hold the integer part plus decimals, and index
            // marks where the point goes. Digits are truncated, not rounded.
            if (value > 0 && value < 10)//ld=98 t=15.5 5.4
            {
                index = 1;
                num[0] = (int)(value * 1000)/ 1000;
                num[1] = (int)(value * 1000 % 1000) / 100;
                num[2] = (int)(value * 1000 % 1000 % 100) / 10;
                num[3] = (int)(value * 1000 % 1000 % 100 % 10);
             
            }
            else if (value > 10 && value < 100)//ld=618 t=15.5 34
            {
                index = 2;
                num[0] = (int)(value * 100) / 1000;
                num[1] = (int)(value * 100 % 1000) / 100;
                num[2] = (int)(value * 100 % 1000 % 100) / 10;
                num[3] = (int)(value * 100 % 1000 % 100 % 10);

            }
            else if (value > 100 && value < 200)//ld=1276 t=15.5 70
            {
                index = 3;
                num[0] = (int)(value * 10) / 1000;
                num[1] = (int)(value * 10 % 1000) / 100;
                num[2] = (int)(value * 10 % 1000 % 100) / 10;
                num[3] = (int)(value * 10 % 1000 % 100 % 10);

            }
            // Worked cases: 2.5 gives 2500 and "2.500"; 34.5 gives 3450 and "34.50"; 150.25 gives
            // 1502 and "150.2". Values in no branch (0, exactly 10 or 100, 200 and above,
            // negatives) keep num all zero with index 1, giving "0.000".
            string str = null;
            for (int i = 0; i < num.Length; i++)
            {
                if (i == index)
                    str += ".";
                str += num[i];
            }
            return str;
        }

        #region 波门delay滑块
        /// <summary>
        /// 控制的滑块位置改变，滚动条值也触发相应的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void spinnerChanged(object sender, int cvalue, EQFragType etype, int itg, EventArgs e)
        {
            // cvalue is taken as the new position; etype and itg are not used here. edmS.Value is
            // then set again inside mySliderValueChanged.
            edmS.Value = cvalue;
            mySliderValueChanged(dslider, cvalue, e);
        }
        /// <summary>
        /// 鼠标双击 让spinner的文本可写状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Spinner_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox t = (TextBox)sender;
            // Unlocks the box for typing and selects everything, so the first keystroke replaces
            // the "ms" readout, which would otherwise fail the numeric filter.
            t.IsReadOnly = false;
            t.Focus();
            t.SelectAll();
        }
        /// <summary>
        /// 鼠标点击其他区域的时候改变spinner的文本为只读状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox t = sender as TextBox;
            // Relocks without committing. Typed text stays in the box until Enter or the next
            // updateDelayPosValue overwrites it.
            t.IsReadOnly = true;
        }
        /// <summary>
        /// 检测文本变化的数据合法性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);
            int changeOffset = change[0].Offset;
            // Only insertions into an editable box are checked, so programmatic writes while
            // read-only pass untouched. Only the first change is examined. A lone "-" is allowed
            // as the start of a number. Otherwise, text that no longer parses loses just the
            // inserted span; for example, typing "x" after "2.0" restores "2.0" and puts the caret
            // where "x" was.
            if (change[0].AddedLength > 0 && !t.IsReadOnly)
            {
                if (t.Text.Equals("-"))
                    return;  // 由于用户可能输入“-”号,所以这种情况不用删除"-"
                double doubleValue;   //用double值存储用户输入数
                if (!double.TryParse(t.Text, out doubleValue))
                {
                    t.Text = t.Text.Remove(changeOffset, change[0].AddedLength);
                    t.Select(changeOffset, 0);
                }
            }
        }
        /// <summary>
        /// 当输入文字后按Enter键后的反应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Text_Preview_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox t = (TextBox)sender;
            if (e.Key.Equals(Key.Enter))
            {
                t.IsReadOnly = true;
                // Drops the five-character prefix from the box name, so text_edmS resolves to the
                // edmS spinner. The lookup depends on that naming pair.
                string name = t.Name.Remove(0, 5);
                string Spin_Value = t.Text.Trim();
                SpinnerControl sc = (SpinnerControl)this.FindName(name);
                // Typed milliseconds are turned into a position through msList. Text that does not
                // parse keeps the spinner's current value before the change is broadcast.
                sc.Value = StrToInt(Spin_Value, sc.Value, msList);
                mySliderValueChanged(dslider, sc.Value, e);
                sc.Focus();
            }
        }
        #endregion
        /// <summary>
        /// 滚动下拉菜单的值改变时，滚动条和spinner串动条也一起改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Delay_Change(object sender, RoutedEventArgs e)
        {
            Textbox_UD_V1 Textbox_UD_V1 = (Textbox_UD_V1)sender;
            // Send_Num is a position index, the same index that updateDelayPosValue writes into
            // Show_Num. So it goes straight to the spinner and the slider path, matching the
            // constructor's lists where index equals position.
            Textbox_UD_V1.Show_Num = Textbox_UD_V1.Send_Num;
            edmS.Value = Textbox_UD_V1.Send_Num;
            mySliderValueChanged(dslider, Textbox_UD_V1.Send_Num,e);
        }
    }
}
