using System;

namespace MonadTasks
{
    class HelpClass
    {
        /// <summary>
        /// parses the leading digits of s that are valid in base nRidx
        /// </summary>
        /// <param name="s"></param>
        /// <param name="nRidx"> max is 36 </param>
        /// <returns></returns>
        public static Int64 StringToInt64(string s, int nRidx)
        {
         
            Int64 val = 0;
            string b = s.ToLower();
      
            // get the user index infomation
            for (int i = 0; i < b.Length; i++)
            {
                if ((charToInt(b[i]) >= nRidx) || charToInt(b[i]) < 0)
                {
                    break;
                }
                val = checked(val * nRidx + charToInt(b[i]));
            }
            return val;
        }

        private static int charToInt(char c)
        {
            if (c < 'a')
            {
                //0-9
                return c - '0';
            }
            else
            {
                //a-z
                return c - 'a' + 10;
            }
        }


        // for sql and powershell
        //
        public static string wrapStringParamer(string param)
        {
            return param.Replace("'", "''");
        }

    }


}
