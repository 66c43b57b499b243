// Stand-in for ELMAH (NuGet serves none): ErrorSignal raises an exception to the ErrorLog that
// ServiceCenter.Current supplies; XmlFileErrorLog keeps one XML file per error in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Elmah
{
    /// <summary>
    /// Imitates ELMAH's logging: ErrorSignal.Raise asks ServiceCenter.Current for an ErrorLog and
    /// stores an Error built from the exception, and XmlFileErrorLog writes one XML file per error,
    /// then reads them back newest first by file name.
    /// </summary>
    public delegate IServiceProvider ServiceProviderQueryHandler(object context);

    public static class ServiceCenter
    {
        // Given the current HttpContext (or null outside ASP.NET), gives the services, among them the ErrorLog.
        public static ServiceProviderQueryHandler Current { get; set; } = context => null;
    }

    public class Error
    {
        public Error() { }

        public Error(Exception e)
        {
            Exception = e;
            Type = e.GetType().FullName;
            Message = e.Message;
            Detail = e.ToString();
            Time = DateTime.UtcNow;
            HostName = Environment.MachineName;
        }

        public Exception Exception { get; }
        public string ApplicationName { get; set; }
        public string HostName { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }
        public DateTime Time { get; set; }
    }

    public abstract class ErrorLog
    {
        public string ApplicationName { get; set; }

        // Stores the error and returns its id.
        public abstract string Log(Error error);

        // The newest errors first, at most max of them.
        public abstract IList<Error> GetErrors(int max);

        public static ErrorLog GetDefault(object context) => ServiceCenter.Current?.Invoke(context)?.GetService(typeof(ErrorLog)) as ErrorLog;
    }

    public class XmlFileErrorLog : ErrorLog
    {
        public XmlFileErrorLog(string logPath)
        {
            if (string.IsNullOrWhiteSpace(logPath)) throw new ArgumentException("An error log folder is required.", nameof(logPath));
            LogPath = logPath;
        }

        public string LogPath { get; }

        public override string Log(Error error)
        {
            Directory.CreateDirectory(LogPath);
            var id = Guid.NewGuid().ToString();
            var time = error.Time.ToUniversalTime();
            new XElement("error",
                new XAttribute("errorId", id),
                new XAttribute("application", ApplicationName ?? error.ApplicationName ?? ""),
                new XAttribute("host", error.HostName ?? ""),
                new XAttribute("type", error.Type ?? ""),
                new XAttribute("message", error.Message ?? ""),
                new XAttribute("time", time.ToString("o")),
                new XElement("detail", error.Detail ?? ""))
                .Save(Path.Combine(LogPath, $"error-{time:yyyy-MM-ddHHmmssZ}-{id}.xml"));
            return id;
        }

        /// <summary>
        /// ELMAH's GetErrors takes a page index, a page size and a list to fill, and returns the
        /// total count; this stub instead returns at most max errors.
        /// </summary>
        public override IList<Error> GetErrors(int max)
        {
            if (!Directory.Exists(LogPath)) return new List<Error>();
            return new DirectoryInfo(LogPath).GetFiles("error-*.xml").OrderByDescending(f => f.Name).Take(max)
                .Select(f => XElement.Load(f.FullName))
                .Select(x => new Error
                {
                    ApplicationName = (string)x.Attribute("application"),
                    HostName = (string)x.Attribute("host"),
                    Type = (string)x.Attribute("type"),
                    Message = (string)x.Attribute("message"),
                    Time = DateTime.Parse((string)x.Attribute("time"), null, System.Globalization.DateTimeStyles.RoundtripKind),
                    Detail = (string)x.Element("detail"),
                }).ToList();
        }
    }

    public sealed class ErrorSignal
    {
        private const string LoggedMark = "Elmah.Logged";
        private readonly object context;

        private ErrorSignal(object context) { this.context = context; }

        public static ErrorSignal FromCurrentContext() => new ErrorSignal(HttpContext.Current);

        // Logs the exception once (a second Raise of the same exception is ignored). A log that is missing or
        // fails is reported on standard error, never to the caller.
        public void Raise(Exception e)
        {
            if (e == null || e.Data.Contains(LoggedMark)) return;
            e.Data[LoggedMark] = true;
            try
            {
                var log = ErrorLog.GetDefault(context);
                if (log == null) Console.Error.WriteLine("Elmah: no ErrorLog configured; error: " + e);
                else log.Log(new Error(e) { ApplicationName = log.ApplicationName });
            }
            catch (Exception failure)
            {
                Console.Error.WriteLine("Elmah: could not log " + e.GetType().FullName + ": " + failure.Message);
            }
        }
    }
}
