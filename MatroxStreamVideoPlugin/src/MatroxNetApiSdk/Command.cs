using System;
using System.Text.RegularExpressions;

namespace MatroxStreamVideoPlugin.MatroxNetApiSdk
{
    /// <summary>
    /// Wraps one request and its text response sent over a Connection.
    /// </summary>
    public class Command
    {
        private Connection _connection;

        /// <summary>
        /// Gets the status.
        /// </summary>
        public CommandStatus? Status { get; private set; }

        /// <summary>
        /// gets the request
        /// </summary>
        public String Request { get; private set; }

        /// <summary>
        /// gets the response
        /// </summary>
        public String Response { get; private set; }


        /// <summary>
        /// Initialisation : stores the connection and the request
        /// </summary>
        /// <param name="connection">connection</param>
        /// <param name="request">command request</param>
        public Command(Connection connection, String request)
        {
            _connection = connection;
            Request = request;
        }


        /// <summary>
        /// Launch a command
        /// </summary>
        /// <returns>Command status</returns>
        public CommandStatus Execute()
        {
            Response = _connection.SendRequest(Request);

            var status = CommandStatus.OK;
            try
            {
                // Digits are stripped before parsing, so a reply such as "NotFound7" becomes
                // NotFound; the match ignores case.
                status = (CommandStatus)Enum.Parse(typeof(CommandStatus), Regex.Replace(Response, @"[\d]", string.Empty), true);
            }
            catch (Exception)
            {                
                // A reply that is not a status name counts as success unless it is empty.
                if (string.IsNullOrEmpty(Response)) 
                    status = CommandStatus.Empty;
                else 
                    status = CommandStatus.OK;
            }
            Status = status;
            return status;
        }
    }
}
