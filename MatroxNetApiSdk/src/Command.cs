namespace MatroxNetApi.MatroxNetApiSdk
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The command.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// The connection.
        /// </summary>
        private Connection _connection;

        /// <summary>
        /// The status.
        /// </summary>
        private CommandStatus? status;

        /// <summary>
        /// The request.
        /// </summary>
        private string request;

        /// <summary>
        /// The response.
        /// </summary>
        private string response;

        /// <summary>
        /// Initializes a new instance of the <see cref="Command"/> class.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        /// <param name="request">
        /// The request.
        /// </param>
        public Command(Connection connection, string request)
        {
            this._connection = connection;
            this.Request = request;
        }

        /// <summary>
        /// Gets the <see cref="MatroxNetApi.MatroxNetApiSdk.CommandStatus"/>.
        /// </summary>
        public CommandStatus? Status
        {
            get => this.status;
            private set => this.status = value;
        }

        /// <summary>
        /// Gets the API request.
        /// </summary>
        public string Request
        {
            get => this.request;
            private set => this.request = value;
        }

        /// <summary>
        /// Gets the API response.
        /// </summary>
        public string Response
        {
            get => this.response;
            private set => this.response = value;
        }

        /// <summary>
        /// Executes the API request.
        /// </summary>
        /// <returns>
        /// The response of the API.
        /// </returns>
        public CommandStatus Execute()
        {
            // SendRequest is synchronized, so commands on one connection never interleave.
            this.Response = this._connection.SendRequest(this.Request);
            CommandStatus result = CommandStatus.OK;
            try
            {
                // Digits are stripped and the match ignores case. For example, "ok1" becomes "ok",
                // which parses as OK.
                result =
                     (CommandStatus)Enum.Parse(typeof(CommandStatus), Regex.Replace(this.Response, @"[\d]", string.Empty), true);
            }
            catch (Exception)
            {
                // When the text does not parse, an empty response gives Empty and any other text
                // counts as OK.
                if (string.IsNullOrEmpty(this.Response)) 
                    result = CommandStatus.Empty;
                else
                    result = CommandStatus.OK;
            }

            this.Status = result;

            return result;
        }
    }
}
