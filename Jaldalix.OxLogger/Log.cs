/*
 * Builds log lines from an optional timestamp, message-type letter and class-name prefix, then
 * passes each line to subscribers of a static event and/or appends it to a text file, and keeps a
 * short history. Write reads the static settings on every call, pads the prefix to the widest
 * prefix seen so far so message bodies line up, and then dispatches. SyncObject serializes the
 * shared padding width, the file append and the history queue. Defaults come from the static
 * constructor.
 */
using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaldalix.OxLogger
{
    public static class Log
    {
        #region nested

        /// <summary>
        /// Subscribers receive the complete formatted line, prefix included, plus the original
        /// type.
        /// </summary>
        public delegate void MessageAddedHandler(string message, MessageType messageType);

        public enum MessageType
        {
            Info,
            Warning,
            Exception,
            Critical,
            Success,
            Error
        }

        #endregion
        #region Static  Fields and Constants

        /// <summary>
        /// Backing delegate for MessageAdded; the accessors change it only through compare-exchange
        /// loops.
        /// </summary>
        private static MessageAddedHandler _messageAdded;

        /// <summary>
        /// Width that prefixes are padded to; it only grows, starting from 10.
        /// </summary>
        private static int _maxLength;

        private static readonly object SyncObject = new object();

        public static event MessageAddedHandler MessageAdded
        {
            // Lock-free subscribe: combine with a snapshot and store the result only if the field
            // still equals that snapshot, otherwise retry with the newer value, so concurrent
            // subscriptions are not lost.
            add
            {
                MessageAddedHandler current = _messageAdded;
                MessageAddedHandler temp;
                do
                {
                    temp = current;
                    MessageAddedHandler toCompare = (MessageAddedHandler)Delegate.Combine(temp, value);
                    current = Interlocked.CompareExchange(ref _messageAdded, toCompare, temp);
                }
                while (current != temp);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove
            {
                MessageAddedHandler current = _messageAdded;
                MessageAddedHandler temp;
                do
                {
                    temp = current;
                    MessageAddedHandler toCompare = (MessageAddedHandler)Delegate.Remove(temp, value);
                    current = Interlocked.CompareExchange(ref _messageAdded, toCompare, temp);
                }
                while (current != temp);
            }
        }

        #endregion
        #region Static  Properties

        public static bool DateMarked { get; set; }

        public static bool TypeMarked { get; set; }

        public static bool ClassNameMarked { get; set; }

        public static string FilePath { get; set; }

        public static bool LogToFileEnabled { get; set; }

        public static bool LogToEventEnabled { get; set; }

        /// <summary>
        /// Write trims this to the 15 most recent lines, so the initial capacity of 16 is never
        /// exceeded.
        /// </summary>
        public static Queue<string> LastMessages
        {
            get;
            set;
        }

        public static bool PaddingEnabled { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Out of the box, lines go to the event only; file output must be switched on explicitly.
        /// </summary>
        static Log()
        {
            PaddingEnabled = true;
            LastMessages = new Queue<string>(16);
            LogToFileEnabled = false;
            LogToEventEnabled = true;
            DateMarked = true;
            TypeMarked = true;
            ClassNameMarked = true;
            FilePath = "Log.log";
            _maxLength = 10;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// A relative FilePath is joined to the application base directory with a backslash, and
        /// the file is opened in Notepad.
        /// </summary>
        public static void OpenLogFile()
        {
            string path;
            if (Path.IsPathRooted(FilePath))
            {
                path = FilePath;
            }
            else
            {
                path = AppDomain.CurrentDomain.BaseDirectory + "\\" + FilePath;
            }
            var process = new System.Diagnostics.Process();
            process.StartInfo.FileName = "notepad.exe";
            process.StartInfo.Arguments = path;
            process.Start();
        }

        public static void Write(
            [Localizable(false)] string message,
            object currentObject = null,
            MessageType messageType = MessageType.Info)
        {
            // With both outputs off, nothing is formatted and the history is not updated.
            if (!LogToEventEnabled && !LogToFileEnabled) return;
            
            var date = string.Empty;
            var messageTypeString = string.Empty;
            var currentObjectString = string.Empty;

            if (DateMarked)
            {
                date = string.Format("[{0}]", GetDate());
            }
            if (TypeMarked)
            {
                messageTypeString = string.Format("[{0}]", GetTypeLetter(messageType));
            }
            if (ClassNameMarked && currentObject != null)
            {
                currentObjectString = string.Format("[{0}]", GetClassName(currentObject));
            }

            var prefix = string.Format("{0}{1}{2}", date, messageTypeString, currentObjectString);

            // Example: the date part is always 21 characters and the type part 3, so a prefix
            // without a class name is 24 long and raises the width from 10 to 24; a later "[Foo]"
            // prefix of 29 raises it to 29, and 24-character prefixes then get 5 trailing spaces.
            // The lock makes the read-and-grow of the shared width atomic.
            if (PaddingEnabled)
            {
                lock (SyncObject)
                {
                    if (prefix.Length > _maxLength)
                    {
                        _maxLength = prefix.Length;
                    }

                    prefix = prefix.PadRight(_maxLength);
                }
            }

            var fullMessage = string.Format("{0} {1}", prefix, message);

            if (LogToEventEnabled)
            {
                // Handlers run synchronously on the calling thread outside the lock; an exception
                // from one stops Write before the file write and the history update.
                OnMessageAddedEvent(fullMessage, messageType);
            }

            if (LogToFileEnabled)
            {
                WriteToFile(fullMessage);
            }

            // Enqueue then trim keeps the history at no more than 15 lines.
            lock (SyncObject)
            {
                LastMessages.Enqueue(fullMessage);

                if (LastMessages.Count > 15)
                {
                    LastMessages.Dequeue();
                }
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Пишет в файл
        /// </summary>
        private static void WriteToFile(string message)
        {
            // Monitor.Enter with the ref flag lets finally release the lock only if it was
            // actually taken.
            var gotLock = false;
            try
            {
                Monitor.Enter(SyncObject, ref gotLock);
                AppendMessageToFile(message, FilePath);
            }
            finally
            {
                if (gotLock) Monitor.Exit(SyncObject);
            }
        }

        /// <summary>
        /// Добавляет информацию в файл.
        /// </summary>
        private static void AppendMessageToFile(string message, string filePath)
        {
            // The file is opened, appended to and closed for every message, and is created if
            // absent.
            var streamWriter = new StreamWriter(filePath, append:true);
            streamWriter.WriteLine(message);
            streamWriter.Close();
        }

        private static void OnMessageAddedEvent(string message, MessageType messageType)
        {
            // Copying to a local keeps an unsubscribe on another thread from nulling the delegate
            // between the check and the call.
            MessageAddedHandler handler = _messageAdded;

            if (handler != null)
            {
                handler(message, messageType);
            }
        }

        /// <summary>
        /// Keeps the text after the last dot of ToString: a default ToString of "A.B.Foo" gives
        /// "Foo"; with no dot, LastIndexOf returns -1 and Remove(0, 0) leaves the text unchanged.
        /// </summary>
        private static string GetClassName(object currentObject)
        {
            string nameString = currentObject.ToString();
            int lastDot = nameString.LastIndexOf('.');
            return nameString.Remove(0, lastDot + 1);
        }

        private static string GetDate()
        {
            // Local time, with hyphens instead of colons in the time part.
            return DateTime.Now.ToString("dd.MM.yyyy HH-mm-ss");
        }

        private static string GetTypeLetter(MessageType messageType)
        {
            // Convert.ToString yields the enum member name, so Error and Exception both map to
            // "E".
            string messageTypeString = Convert.ToString(messageType);
            // Keeps only the first letter of the enum name, e.g. "Warning" becomes "W".
            return messageTypeString.Remove(1);
        }
        
        #endregion
    }
}
