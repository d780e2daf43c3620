/*
 * Gates use by a fixed cut-off date. Before the cut-off every check passes; after it, a check
 * passes only when the given file was last written before the cut-off.
 */
using System;
using System.IO;

namespace Pug.Utilities
{
    public static class License
    {
        private static DateTime expiration_date = new DateTime(2026, 1, 1);
        private static string expiration_message =  "Expiration date reached. Please update Pug.gha to the latest version on food4rhino.";

        public static bool CheckExpirationDate(string file_path, out string msg)
        {
            msg = "";
            if (DateTime.Compare(DateTime.Now, expiration_date) > 0)
            {
                // Once the cut-off has passed, a null path fails. A failing check sets msg to the
                // expiration text, and a passing one leaves msg empty.
                if (file_path != null && DateTime.Compare(File.GetLastWriteTime(file_path), expiration_date) < 0)
                {
                    return true;
                }
                else
                {
                    msg = expiration_message; 
                    return false;
                }
            }
            return true;
        }
    }
}
