/*
 * Stands in for the lorbeVel client (Client.exe) in the add-in tests: each start appends one line
 * with its arguments, separated by tabs, to calls.txt beside the exe.
 */
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calls.txt"), string.Join("\t", args) + "\n");
    }
}
