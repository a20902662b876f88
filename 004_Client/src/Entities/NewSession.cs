/*
 * Creates a uniquely numbered folder for one send session and can later delete it. IsValid is true
 * only from successful creation until Remove deletes the folder.
 */
using System.IO;

namespace Client.Entities {
  internal class NewSession {
    public string FullPath { get; private set; }
    public bool IsValid { get; private set; }

    public NewSession(string folder, string name, int pId = 0) {
      var n = 0;
      var pStr = pId.ToString("000000");
      IsValid = false;
      do {
        n++;
        // For n = 1 and pId = 42 the name is ENS100001_000042_name, because the format "100000"
        // prints a literal 1 followed by n padded to five digits.
        FullPath = Path.Combine(folder, "ENS" + n.ToString("100000") + @"_" + pStr + @"_" + name);
        if (Directory.Exists(FullPath) && (n < 100000)) continue;
        if (!Directory.Exists(FullPath))
          try {
            Directory.CreateDirectory(FullPath);
            IsValid = true;
          } catch {
            // ignored
          }
        if (IsValid || (n >= 100000)) break;
      } while (true);
    }

    public void Remove() {
      if (!IsValid) return;
      if (!Directory.Exists(FullPath)) return;
      // File deletion failures are ignored, so if any file remains the directory delete fails and
      // IsValid stays true.
      foreach (var file in Directory.GetFiles(FullPath))
        try {
          File.Delete(file);
        } catch {
          // ignored
        }
      try {
        Directory.Delete(FullPath);
        IsValid = false;
      } catch {
        // ignored
      }
    }
  }
}
