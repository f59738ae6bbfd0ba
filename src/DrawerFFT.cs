/*
 * Loads per-band EQ settings for one or more channels from the shared Data singleton into an
 * XChannelFFTDataGenerator, then hands it the FFTDrawer and redraws. Each band reads its byte
 * eq_byPass flag and takes either paramOfEQ or paramOfFlatEQ values for its slot. In multi-line
 * mode, channel 1 fills slots 0 onward and channel 2 fills slots from 10.
 */
using System.Windows;

using Lib.Controls;

namespace D500point4
{
    public class DrawerFFT
    {
        FFTDrawer fftControl;
        XChannelFFTDataGenerator chanlDataGenerator;
        Data data;

        public DrawerFFT(int dEqNum, FFTDrawer fft)
        {
            if (fft == null)
            {
                // Only shows a message; construction still carries on.
                MessageBox.Show("fftDrawer cannot be null");
            }
            data = Data.getInstance();

            fftControl = fft;

            chanlDataGenerator = new XChannelFFTDataGenerator(10);
        }
        public void drawEQ(int chindex)
        {
            // Both loops use the drawer's band count, so m_eqEdit must hold at least CEQNumber
            // entries.
            int nums = fftControl.CEQNumber;

            // In multi-line mode this overload sets no parameters and redraws what the generator
            // already holds.
            if (!fftControl.isSupportMutiLine)
            {
                for (int idx = 0; idx < nums; idx++)
                {
                    byte byPass = data.m_ChanelEdit[chindex].m_eqEdit[idx].eq_byPass;

                    // A zero flag uses the band's real parameters; any other value uses
                    // paramOfFlatEQ.
                    if (byPass == 0)
                        chanlDataGenerator.setEQParam(data.paramOfEQ(idx, chindex), idx, fftControl);
                    else
                        chanlDataGenerator.setEQParam(data.paramOfFlatEQ(idx, chindex), idx, fftControl);
                }
            }

            // Parameters are set before the adapter and redraw so the redraw sees them.
            chanlDataGenerator.setFFTAdapter(fftControl);
            fftControl.Redraw();
        }

        public void drawEQ()
        {
            int nums = fftControl.CEQNumber;

            // Single-line mode draws only channel 0.
            if (!fftControl.isSupportMutiLine)
            {
                for (int idx = 0; idx < nums; idx++)
                {
                    byte byPass = data.m_ChanelEdit[0].m_eqEdit[idx].eq_byPass;

                    if (byPass == 0)
                        chanlDataGenerator.setEQParam(data.paramOfEQ(idx, 0), idx, fftControl);
                    else
                        chanlDataGenerator.setEQParam(data.paramOfFlatEQ(idx, 0), idx, fftControl);
                }
            }
            else
            {
                for (int idx = 0; idx < nums; idx++)
                {
                    byte byPass = data.m_ChanelEdit[1].m_eqEdit[idx].eq_byPass;

                    if (byPass == 0)
                        chanlDataGenerator.setEQParam(data.paramOfEQ(idx, 1), idx, fftControl);
                    else
                        chanlDataGenerator.setEQParam(data.paramOfFlatEQ(idx, 1), idx, fftControl);
                }

                for (int idx = 0; idx < nums; idx++)
                {
                    byte byPass = data.m_ChanelEdit[2].m_eqEdit[idx].eq_byPass;

                    // The offset of 10 keeps channel 2's bands from overwriting channel 1's slots
                    // 0 to nums-1.
                    if (byPass == 0)
                        chanlDataGenerator.setEQParam(data.paramOfEQ(idx, 2), idx + 10, fftControl);
                    else
                        chanlDataGenerator.setEQParam(data.paramOfFlatEQ(idx, 2), idx + 10, fftControl);
                }
            }

            chanlDataGenerator.setFFTAdapter(fftControl);
            fftControl.Redraw();
        }
    }
}
