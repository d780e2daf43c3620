/*
 * Captures console text. GHWriter's static constructor installs a TFWriter as Console.Out. Each
 * WriteLine(string) is stored, echoed to the Rhino command line, and passed to an inner writer
 * when one exists.
 */
using Rhino;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tensorflow;

namespace Pug.Utilities
{
    public class TFWriter: TextWriter
    {
        private TextWriter original;
        private List<string> lines = new List<string>();

        public TFWriter(TextWriter original)
        {
            this.original = original;
        }

        public override Encoding Encoding
        {
            get { return Encoding.Default; }
        }

        /// <summary>
        /// Only this overload is overridden, so plain Write calls reach TextWriter's base methods,
        /// which do not call this one.
        /// </summary>
        public override void WriteLine(string value)
        {

            lines.Add(value);
            original?.WriteLine(value);

            RhinoApp.WriteLine(value);
        }

        public string[] GetLines()
        {
            return lines.ToArray();
        }
    }

    public static class GHWriter
    {
        public static bool Activate;
        private static TFWriter writer;


        /// <summary>
        /// Runs once, when GHWriter is first used. The redirect is set to null just before it is
        /// passed in, so the writer has no inner writer.
        /// </summary>
        static GHWriter()
        {
            Tensorflow.Binding.tf_output_redirect = null;
            writer = new TFWriter(Tensorflow.Binding.tf_output_redirect);
            Console.SetOut(writer);
        }
    }
}
