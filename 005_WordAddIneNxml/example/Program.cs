/*
 * Plays Word's part for the add-in and no more: it opens a mail-merge document of three records in
 * the stand-in Word, loads ThisAddIn into it, shows the ribbon (GetCustomUI, Ribbon_Load, GetImage
 * for each button) and presses the button named on the command line. Dialogs and message boxes
 * are answered by the person. With --client-path DIR it first sets the registry value ClientPath,
 * where the add-in looks for DIR/Client.exe.
 * Usage: WordAddInExample.exe send|check|merge [--client-path DIR]
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Win32;
using WordAddIn_eN_xml;
using Word = Microsoft.Office.Interop.Word;

static class Program
{
    static readonly Dictionary<string, string> Buttons = new Dictionary<string, string>
    {
        { "send", "button_eNSenden" }, { "check", "button_eNSerienbriefCheck" }, { "merge", "button_eNSerienbriefSenden" },
    };

    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1 || !Buttons.ContainsKey(args[0]) || (args.Length > 1 && (args.Length != 3 || args[1] != "--client-path")))
        {
            Console.Error.WriteLine("usage: WordAddInExample.exe send|check|merge [--client-path DIR]");
            return 2;
        }
        if (args.Length == 3)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\lorbeVel\lorbeVel E-POST Client", "ClientPath", Path.GetFullPath(args[2]));
        }

        Word.Application word = new Word.Application
        {
            ActiveDocument = new Word.Document("Serienbrief.docx", new[]
            {
                Record("Anna Schmidt", "Lindenweg 3", "10115 Berlin"),
                Record("Bernd Meier", "Am Markt 12", "50667 Köln"),
                Record("Clara Vogel", "Hafenstraße 7", "20457 Hamburg"),
            }),
        };
        ThisAddIn addIn = new ThisAddIn();
        addIn.Start(word);
        RibbonHost ribbon = new RibbonHost(addIn.RequestRibbon());
        foreach (string id in ribbon.ButtonIds)
        {
            using (Bitmap image = (Bitmap)ribbon.GetImage(id))
            {
                Console.WriteLine(id + ": " + image.Width + "x" + image.Height);
            }
        }
        ribbon.Press(Buttons[args[0]]);
        addIn.Stop();
        return 0;
    }

    static IDictionary<string, string> Record(string name, string street, string city) =>
        new Dictionary<string, string> { { "Name", name }, { "Strasse", street }, { "Ort", city } };
}
