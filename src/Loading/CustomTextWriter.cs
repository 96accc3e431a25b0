/*
 * Sends text output to several TextWriter instances at once: every Write and WriteLine overload,
 * plus Flush and Close, loops over the Writers array in order and repeats the same call on each
 * element. Each overload is forwarded as it is rather than left to the base class. As a result,
 * each inner writer applies its own formatting, culture and NewLine to the value. The array must
 * hold at least one writer, and the first one supplies the reported Encoding. Closing or disposing
 * the wrapper closes every inner writer, so the wrapper takes ownership of them.
 */
using System.Text;
using System.IO;
using System;

namespace AlneDex.Database.Community.Migration.Companies.Loading
{
    public class CustomTextWriter : TextWriter
    {
        /// <summary>
        /// This holds the array passed to the constructor, not a copy, so later changes to that
        /// array's elements change where output goes.
        /// </summary>
        public TextWriter[] Writers { get; private set; }

        /// <summary>
        /// A null array fails at writers.Length with a NullReferenceException. Null elements are
        /// not checked here and only fail on the first forwarded call.
        /// </summary>
        public CustomTextWriter(TextWriter[] writers)
        {
            if (writers.Length < 1)
            {
                throw new Exception("Invalid TextWriter Array: Length must be greater or equal than 1");
            }

            this.Writers = writers;
        }


        /// <summary>
        /// This is taken from index 0 only. In Main that is Console.Out, so a file writer with a
        /// different encoding is not reflected here.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                return this.Writers[0].Encoding;
            }
        }

        /// <summary>
        /// This does not call base.Close, which would call Dispose(true) and so come back here.
        /// Inner writers are closed in array order.
        /// </summary>
        public override void Close()
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Only managed disposal closes the inner writers; base.Dispose then runs the normal
        /// TextWriter cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pushes buffered text out of each writer, for example a StreamWriter that holds text
        /// until its buffer fills or it is flushed.
        /// </summary>
        public override void Flush()
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Flush();
            }
        }

        public override void Write(char[] buffer)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(buffer);
            }
        }

        /// <summary>
        /// Each writer checks index and count itself. If they are out of range, the first writer
        /// throws and the later ones receive nothing.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(buffer, index, count);
            }
        }

        public override void Write(ulong value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(bool value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(char value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(uint value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(decimal value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// The string goes whole to each writer rather than through the base class's conversion
        /// into single characters.
        /// </summary>
        public override void Write(string value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(double value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(float value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Each writer converts the number to text with its own FormatProvider.
        /// </summary>
        public override void Write(int value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(long value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        public override void Write(object value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// The same arg array reaches every writer. Each one formats with its own FormatProvider,
        /// so culture-dependent output such as dates can differ between console and file.
        /// </summary>
        public override void Write(string format, params object[] arg)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(format, arg);
            }
        }

        public override void Write(string format, object arg0)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(format, arg0);
            }
        }

        public override void Write(string format, object arg0, object arg1)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(format, arg0, arg1);
            }
        }

        public override void Write(string format, object arg0, object arg1, object arg2)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.Write(format, arg0, arg1, arg2);
            }
        }

        /// <summary>
        /// Each writer appends its own NewLine after the text, so line endings can differ between
        /// the targets.
        /// </summary>
        public override void WriteLine(char[] buffer)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(buffer);
            }
        }

        public override void WriteLine(char[] buffer, int index, int count)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(buffer, index, count);
            }
        }

        public override void WriteLine(ulong value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(bool value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(char value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(uint value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(decimal value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(string value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        /// <summary>
        /// This writes only each writer's own line terminator.
        /// </summary>
        public override void WriteLine()
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine();
            }
        }

        public override void WriteLine(double value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(float value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(int value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        public override void WriteLine(long value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }
        }

        /// <summary>
        /// A null value produces just a line terminator on each writer, because TextWriter writes
        /// nothing for a null object.
        /// </summary>
        public override void WriteLine(object value)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(value);
            }

        }

        /// <summary>
        /// Composite formatting runs once per writer. A malformed format string throws
        /// FormatException from the first writer before the others receive anything.
        /// </summary>
        public override void WriteLine(string format, params object[] arg)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(format, arg);
            }
        }

        public override void WriteLine(string format, object arg0)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(format, arg0);
            }
        }

        public override void WriteLine(string format, object arg0, object arg1)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(format, arg0, arg1);
            }
        }

        /// <summary>
        /// The three-argument form is forwarded unchanged, so each target keeps its own culture and
        /// line ending.
        /// </summary>
        public override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            foreach (TextWriter writer in Writers)
            {
                writer.WriteLine(format, arg0, arg1, arg2);
            }
        }
    }
}
