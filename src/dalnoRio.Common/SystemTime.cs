/*
 * Provides a process-wide clock made of a reference time plus a Stopwatch's elapsed milliseconds.
 * The static constructor starts from the PC clock, then a background task tries to replace the
 * reference with time read from a web time service, falling back to the PC clock if that fails.
 * TimeRef reports which source is in use and stays None until the task finishes. Reads and updates
 * share a lock on the Stopwatch.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Text.RegularExpressions;

namespace dalnoRio.Common
{
    public static class SystemTime
    {
        public enum TimeRefType {
            AtomTime,Local,None
        }
        private static System.Diagnostics.Stopwatch refStopWatch = new System.Diagnostics.Stopwatch();
        public static TimeRefType TimeRef { get; private set; }
        private static DateTime refTime;

        static SystemTime()
        {
            TimeRef = TimeRefType.None;
            refTime = DateTime.Now;
            refStopWatch.Start();
            
            try
            {


                // Runs once, when SystemTime is first used; the server address comes from the
                // ATOMIC_TIME_SERVER environment variable, or a built-in default when it is unset.
                Task fetchAtomTimeTask = new Task(async () =>
                {

                    try
                    {
                        WebRequest req = WebRequest.Create(Environment.GetEnvironmentVariable("ATOMIC_TIME_SERVER") ?? "https://www.nist.time.gov/actualtime.cgi?lzbc=siqm9b");
                        // The request gets 2 seconds; a slower or failing one lands in the catch
                        // and switches to the PC clock.
                        var timeoutTask = Task.Delay(2000);
                        var responseTask = req.GetResponseAsync();

                        Task first = await Task.WhenAny(responseTask, timeoutTask);
                        if (first != responseTask)
                        { //req takes longer than 2 seconds
                            // A response that still arrives is released unread.
                            responseTask.ContinueWith(t => t.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
                            throw new System.TimeoutException("Timedout waiting for atomic time..");
                        }

                        var response = responseTask.Result;
                        // The time spent from the response's arrival is added to the server time
                        // below, so CurrentTime counts from when the server time was taken.
                        var arrived = refStopWatch.ElapsedMilliseconds;
                        string html;
                        using (response)
                        using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                            html = reader.ReadToEnd();
                        // Reads the first time="..." attribute as microseconds since 1970:
                        // dividing by 1000 gives milliseconds, so 1,500,000 becomes 1970-01-01
                        // 00:00:01.5. A non-numeric value throws into the catch.
                        string timeStr = Regex.Match(html, @"(?<=\btime="")[^""]*").Value;
                        double timestamp = Convert.ToInt64(timeStr) / 1000.0;
                        DateTime time = new DateTime(1970, 1, 1);
                        time = time.AddMilliseconds(timestamp);
                        // The stopwatch restarts with the new reference time, under the lock that
                        // CurrentTime reads with, so it never counts from the old one.
                        lock (refStopWatch)
                        {
                            time = time.AddMilliseconds(refStopWatch.ElapsedMilliseconds - arrived);
                            refStopWatch.Reset();
                            refStopWatch.Start();
                            // ToLocalTime treats the unspecified-kind epoch value as UTC, so
                            // refTime ends up local like DateTime.Now.
                            refTime = time.ToLocalTime();
                        }
                        TimeRef = TimeRefType.AtomTime;
                    }
                    catch (Exception ex)
                    {
                        //we got no time :( Lets use the pc clock..
                        lock (refStopWatch)
                        {
                            // Restarting from DateTime.Now keeps CurrentTime on the PC clock.
                            refStopWatch.Reset();
                            refStopWatch.Start();
                            refTime = DateTime.Now;
                        }
                        TimeRef = TimeRefType.Local;
                    }

                });
                fetchAtomTimeTask.Start();
            }
            catch {

            }


        }
        public static DateTime CurrentTime
        {
            // Locking together with the updates keeps refTime and the elapsed count from belonging
            // to different references.
            get { lock (refStopWatch) return refTime.AddMilliseconds(refStopWatch.ElapsedMilliseconds); }
        }
    }
}
