/*
 * Writes lines to a StreamWriter from FolderManager.CreateText; Dispose flushes and closes it, so
 * each instance must be disposed, for example with using.
 */
using System;
using System.IO;

namespace SqlScripter.BusinessLogic
{
    /// <summary>A text file written through a large buffer.</summary>
    public class BufferedStreamWriter : IDisposable
    {
        readonly StreamWriter writer;

        public BufferedStreamWriter(string path)
        {
            writer = FolderManager.CreateText(path);
        }

        public void WriteLine(string text)
        {
            writer.WriteLine(text);
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
