// Replaces the maker's Lib.Controls.MyControls, which cannot be had: the settings of a channel.
namespace Lib.Controls
{
    public enum LED_Status { Red, Grey }

    public enum EQFragType { EQ_Freq, EQ_Gain, EQ_Q }

    public enum GDSliderType { GDSLIDER_Exp }

    /// <summary>
    /// One EQ band, as indexes into the frequency, gain and Q tables.
    /// </summary>
    public class EQEdit
    {
        public byte eq_byPass, eq_Filterindex, eq_qfactorindex;
        public int eq_gainindex, eq_freqindex;

        public void copyEQ(EQEdit other)
        {
            eq_byPass = other.eq_byPass;
            eq_Filterindex = other.eq_Filterindex;
            eq_qfactorindex = other.eq_qfactorindex;
            eq_gainindex = other.eq_gainindex;
            eq_freqindex = other.eq_freqindex;
        }
    }

    public class LimitEdit
    {
        public byte limit_threshold, limit_ratio, limit_bypas;
        public int limit_attack, limit_release;

        public void copyLimitData(LimitEdit other)
        {
            limit_threshold = other.limit_threshold;
            limit_ratio = other.limit_ratio;
            limit_bypas = other.limit_bypas;
            limit_attack = other.limit_attack;
            limit_release = other.limit_release;
        }
    }

    public class CHEdit
    {
        public byte chGain, chMute, eqAll_bypas;
        public int delayTime;
        public EQEdit[] m_eqEdit;
        public LimitEdit dynLimitData = new LimitEdit();

        public CHEdit(int eqCount)
        {
            m_eqEdit = new EQEdit[eqCount];
            for (int i = 0; i < eqCount; i++)
                m_eqEdit[i] = new EQEdit();
        }
    }

    /// <summary>
    /// One band as the curve drawer takes it: values, not indexes.
    /// </summary>
    public class EQParam
    {
        public double Freq, Gain, QValue;
        public int TypeFilter;
        public byte ByPass;
    }
}
