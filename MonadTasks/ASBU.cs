/*
 * Copies the text of a temp file named by a one-time token into a SecureString one character at a
 * time, then deletes that file.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace MonadTasks
{
    public class ASBU
    {
        public static SecureString gpott(string OneTimeToken)
        {

            SecureString ss = new SecureString();

            StreamReader rd = null;

            string tempLoc = Path.Combine(Path.GetTempPath(), OneTimeToken);

            try
            {
                rd = new StreamReader(tempLoc);
                while (true)
                {
                    int inn = rd.Read();
                    if (inn < 0) break;
                    ss.AppendChar((char)inn);

                }
            }
            catch (Exception ex)
            {
                // A failed read is only printed; the characters read before it are still returned,
                // and the finally block deletes the file anyway.
                Console.WriteLine("Error gpott: "  + ex.ToString());
            }

            finally
            {
                if (rd != null) rd.Close();
                File.Delete(tempLoc);
            }

            return (ss);


        }
    }
}
