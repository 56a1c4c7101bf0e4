/*
 * Holds the validation messages shown to users as string constants. The screen-capture and
 * videowall models return them from their IDataErrorInfo indexers when a field fails its check:
 * both use POSITIVE_NUMBER_TOOLTIP, screen capture also uses ONE_TO_100_TOOLTIP, and videowall
 * also uses DIRECTORY_TOOLTIP.
 */
namespace TorviVan.Validation
{
    public class Tooltips
    {
        /// <summary>
        /// The two trailing spaces are part of the displayed text.
        /// </summary>
        public const string BOOLEAN_TOOLTIP = "Enter valid value, e.g. \"true\"/\"false\"  ";
        public const string SIZE_TOOLTIP = "Enter valid value, e.g. \"1024x768\"";
        public const string POSITION_TOOLTIP = "Enter valid value, e.g. \"10x10\"";
        public const string CUBES_TOOLTIP = "Enter valid value, e.g. \"3x2\"";
        public const string ASPECT_TOOLTIP = "Enter valid value, e.g. \"10:5\"";
        public const string PORT_TOOLTIP = "Enter valid value, e.g. \"8080\"";
        public const string IP_TOOLTIP = "Enter valid value, e.g. \"192.186.1.2\"";
        public const string NOT_EMPTY_TOOLTIP = "This field must not be empty";
        public const string UNIQUE_ID_TOOLTIP = "Id must be unique and not empty";
        public const string UNIQUE_TITLE_TOOLTIP = "Title must be unique and not empty";
        public const string UNIQUE_NAME_TOOLTIP = "Name must be unique and not empty";
        /// <summary>
        /// Each escaped pair yields one backslash, so the example shows as http:\\valid-url.com\
        /// with quotes around it.
        /// </summary>
        public const string URL_TOOLTIP = "Enter valid value, e.g. \"http:\\\\valid-url.com\\\"";
        public const string DISPLAY_ID_TOOLTIP = "Display Id must contain only numbers, e.g. \"123\"";
        public const string ROOM_ID_TOOLTIP = "Room Id must contain only numbers and english letters, e.g. \"123ABC\"";
        public const string NAME_PASSWORD_TOOLTIP = "Name and password must contain only numbers and english letters, e.g. \"123ABC\"";
        public const string POSITIVE_NUMBER_TOOLTIP = "Enter a positive number, e.g. 100";
        /// <summary>
        /// The escaped pair yields a single backslash, so the example shows as "C:\test".
        /// </summary>
        public const string DIRECTORY_TOOLTIP = "Enter a valid directory, e.g. \"C:\\test\"";
        public const string ONE_TO_100_TOOLTIP = "Value must be between 1 an 100";
        public const string MATRIX_INPUT_NAME_TOOLTIP = "Matrix input name must contain only numbers and english letters, e.g. \"123ABC\"";
    }
}
