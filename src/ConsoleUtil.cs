using System;

namespace D500point4
{
    class ConsoleUtil
    {
        //是否打印日志
        public static bool isLogging = true;
        /// <summary>
        /// Nothing is written while isLogging is false; clearing it silences every log call in
        /// the program.
        /// </summary>
        public static void Log(String content)
        {
            //是否打印日志
            if (isLogging)
            {
                Console.WriteLine("--------Log>>>>>> " + content);
            }
        }
    }
}
