/*
 * Once Initialize subscribes it to a build event source, this MSBuild logger collects the message
 * of each build error into a list, which Errors exposes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace PWCore.View {
    class ErrorLogger : ILogger {
        private List<String> errors = new List<String>();
        private String parameters;
        private LoggerVerbosity verbosity = LoggerVerbosity.Normal;
        public void Initialize(IEventSource eventSource) {
            // With a null event source nothing is subscribed, so Errors stays empty.
            if (eventSource != null) {
                eventSource.ErrorRaised += new BuildErrorEventHandler(ErrorRaised);
            }
        }
        public void Shutdown() { }
        private void ErrorRaised(object sender, BuildErrorEventArgs e) {
            // Only the message text is kept; the event's file, line and code are dropped.
            errors.Add(e.Message);
        }
        public List<String> Errors {
            get { return errors; }
        }
        string ILogger.Parameters {
            get { return parameters; }
            set { parameters = value; }
        }
        LoggerVerbosity ILogger.Verbosity {
            get { return verbosity; }
            set { verbosity = value; }
        }
    }
}
