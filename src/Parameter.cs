/*
 * Declares four input and four output channel counts, plus byte fields named for delay time, gain,
 * invert and mute.
 */
namespace D500point4
{
    class Parameter
    {
        public const int NUM_INPUT_CHANNELS = 4;
        public const int NUM_OUTPUT_CHANNELS = 4;

        public byte CHANNEL_DELAYTIME;
        public byte CHANNEL_GAIN;
        public byte CHANNEL_INVERT;
        public byte CHANNEL_MUTE;

        public Parameter()
        {
            initAllParameters();
        }

        private void initAllParameters()
        {

        }
    }
}
