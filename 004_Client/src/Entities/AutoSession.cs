/*
 * Ties a Parameter and a StatusXml to one session directory. The display name is taken from the
 * directory name: when that name starts with "ens" (ignoring case), the first ten characters are
 * dropped. Remove deletes the folder named by the parameter's FolderPath, not the path passed to
 * the constructor.
 */
using System.IO;

namespace Client.Entities
{
    class AutoSession
    {
        public Parameter Para { get; set; }
        public StatusXml Status { get; set; }
        public string Name { get; set; }

        public AutoSession(Parameter para, string sPath)
        {
            Para = para;
            DirectoryInfo sess = new DirectoryInfo(sPath);
            if (sess != null)
            {
                Name = sess.Name;
                if (Name.ToLower().IndexOf("ens") == 0)
                {
                    Name = Name.Substring(10);      // Der Präfix hat 10 Zeichen
                }
            }
            else
            {
                Name = "Ungültige Session";
            }
            Status = new StatusXml(sPath, Name);
        }

        public void SetUser(string user)
        {
            Para.SetUser(user);
        }

        /// <summary>
        /// Each file deletion is tried on its own and failures are ignored. Directory.Delete is not
        /// recursive, so a folder with subfolders or locked files stays, and that error is ignored
        /// too.
        /// </summary>
        public void Remove()
        {
            if (Directory.Exists(Para.FolderPath))
            {
                foreach (string f in Directory.GetFiles(Para.FolderPath))
                {
                    try { File.Delete(f); } catch { };
                }
                try { Directory.Delete(Para.FolderPath); } catch { };
            }
        }
    }
}
