namespace ConvertingTools
{
    public class StringToInt
    {
        /// <summary>
        /// Throws FormatException or OverflowException as int.Parse does.
        /// </summary>
        public static int ConvertStringToInt(string value)
        {
            return int.Parse(value);
        }
    }
}
