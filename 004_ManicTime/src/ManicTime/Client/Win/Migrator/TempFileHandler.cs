using System;
using System.IO;

namespace ManicTime.Client.Win.Migrator
{
    public class TempFileHandler
    {
        /// <summary>The file name with a part that no other run uses.</summary>
        public string GetUniqueFileName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) + "-" + Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
        }
    }
}
