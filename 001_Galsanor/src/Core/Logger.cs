/*
 * Keeps the latest server events in memory and writes each event as a tab-separated line to a
 * session log file. The constructor rotates earlier sessions by shifting GalsanorOPC_00.log to _01
 * and onward, then opens a fresh _00. Add, Content, Close and Clear share one lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Galsanor.Core
{
    public class Logger
    {
        /// <summary>
        /// Once the list grows past this count, Add drops the oldest event.
        /// </summary>
        private int EVENTS_STORAGE_LIMIT = 1000;
        /// <summary>
        /// A rotation target numbered at or above this is deleted rather than shifted further, so
        /// for example _09 then replaces _10.
        /// </summary>
        private int KEEP_LOG_SESSION_COUNT = 10;
        private const string prefix = "GalsanorOPC_";
        private const string suffix = ".log";

        private string directory;
        StreamWriter streamWriter; 

        private object lockObject = new object();

        public Logger(string logDirectory)
        {
            directory = logDirectory;

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                };

            
            // A _00 file left by a previous session is rotated out before the new one is created.
            var fileName = getLogFileName(0);
            

            if (File.Exists(fileName))
            {
                shiftLogFile(new FileInfo(fileName));
            }



            //создаем файл и возвращаем поток для последующих операций с ним в режиме записи [false]
            streamWriter = new StreamWriter(fileName, false, Encoding.GetEncoding(1251));
            // Each line reaches the file at once instead of waiting for Close.
            streamWriter.AutoFlush = true;

        }

        private String getLogFileName(int ordinal)
        {
            // The ordinal is padded to two digits, so 3 gives directory\GalsanorOPC_03.log.
            return directory + @"\" + prefix + ordinal.ToString("00") + suffix;
        }

        //сдвигает файлы протоколов
        //вида prefix_00.log -> prefix_01.log и т.д. до фиксированного числа
        //эта функция по идее вызывается только при старте сервера
        private void shiftLogFile(FileInfo file)
        {
            // The prefix holds one '_', so GalsanorOPC_04.log yields "04" here.
            var ss = file.Name.Split(new char[] { '_', '.' })[1];
            // Any parse, delete or move failure is swallowed and leaves this file where it is.
            try
            {
                int num = Convert.ToInt32(ss);

                var name = getLogFileName(num + 1);

                // Higher files are shifted first, so each move lands on a freed name.
                if (File.Exists(name))
                {
                    if (num + 1 >= KEEP_LOG_SESSION_COUNT)
                        File.Delete(name);
                    else
                        shiftLogFile(new FileInfo(name));
                }

                file.MoveTo(name);

            }
            catch (Exception)
            {
            }
        }

        List<ServerEvent> msgList = new List<ServerEvent>();

        public void Add(ServerEvent Event)
        {
            lock (lockObject)
            {
                msgList.Add(Event);
                if (msgList.Count > EVENTS_STORAGE_LIMIT)
                {
                    // Removing index 0 drops the oldest event, so the list holds at most the
                    // limit.
                    msgList.RemoveAt(0);
                }

                // After Close the writer is null, and events are kept only in memory.
                if (streamWriter != null)
                {
                    streamWriter.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
                        Event.TimeStamp.ToString("G"), Event.Class, Event.Facility, Event.Entity, Event.Message, Event.ExtendedInfo));

                }
            }
        }

        public ServerEvent[] Content
        {
            get 
            {
                lock (lockObject)
                {
                    // Returns a copy, so callers can iterate it without holding the lock.
                    return msgList.ToArray();
                }
            }
        }


        public void Close()
        {
            lock (lockObject)
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;

                }
            }
        }

        public void Clear()
        {
            lock (lockObject)
            {
                // Only the in-memory list is emptied; the log file keeps its lines.
                msgList.Clear();
            }
        }
    }
}
