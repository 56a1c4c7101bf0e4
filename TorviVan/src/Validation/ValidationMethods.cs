/*
 * Supplies ready-made predicates that the config models use to check string field values. Most are
 * regex matches; the rest parse numbers, booleans or URIs. Each property builds a fresh delegate
 * on every access. The regex checks call Regex.IsMatch directly and throw ArgumentNullException on
 * a null value, while the parsing checks report null as invalid.
 */
namespace TorviVan.Validation
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Class implementing various methods for validation config files.
    /// </summary>
    public static class ValidationMethods
    {
        /// <summary>
        /// Width and height of 1 to 5 digits each, joined by a lowercase x: "1920x1080" matches,
        /// but "1920X1080" and "1920 x 1080" do not. In .NET, $ also matches before a final
        /// newline, so "8080\n" passes this and the other anchored patterns.
        /// </summary>
        private const string SIZE_VALIDATION_PATTERN = @"^\d{1,5}x\d{1,5}$";

        /// <summary>
        /// Digits only, with no bound beyond five digits, so "0" and "99999" both match.
        /// </summary>
        private const string PORT_NUMBER_VALIDATION_PATTERN = @"^\d{1,5}$";

        /// <summary>
        /// For example "16:9" or "1920:1080"; each side has 1 to 4 digits.
        /// </summary>
        private const string ASPECT_VALIDATION_PATTERN = @"^\d{1,4}:\d{1,4}$";

        private const string IP_VALIDATION_PATTERN =
            @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";

        private const string URL_VALIDATION_PATTERN = @"^https?\://.{3,50}$";

        /// <summary>
        /// 1 to 50 digits, with no sign or separators.
        /// </summary>
        private const string NUMBER_VALIDATION_PATTERN = @"^\d{1,50}$";

        /// <summary>
        /// ASCII letters and digits only, 1 to 50 characters.
        /// </summary>
        private const string ID_ROOM_VALIDATION_PATTERN = @"^[A-Za-z0-9]{1,50}$";

        /// <summary>
        /// Same character set as the room id pattern, with no upper length limit.
        /// </summary>
        private const string CHARACTER_NUMBER_VALIDATION_PATTERN = @"^[A-Za-z0-9]+$";

        /// <summary>
        /// Same rule as the room id pattern.
        /// </summary>
        private const string MATRIX_INPUT_NAME_VALIDATION_PATTERN = @"^[A-Za-z0-9]{1,50}$";

        /// <summary>
        /// Gets the method of validation widthxheight.
        /// </summary>
        public static ValidationMethod SizeValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, SIZE_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation port.
        /// </summary>
        public static ValidationMethod PortNumberValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, PORT_NUMBER_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation aspect.
        /// </summary>
        public static ValidationMethod AspectValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, ASPECT_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation IP.
        /// </summary>
        public static ValidationMethod IpValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, IP_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation not empty string.
        /// </summary>
        public static ValidationMethod EmptyStringValidation =>
            new ValidationMethod(p => !string.IsNullOrWhiteSpace(p));

        /// <summary>
        /// Gets the method of validation boolean value.
        /// </summary>
        public static ValidationMethod BooleanValidation => new ValidationMethod(
            p =>
                {
                    try
                    {
                        // bool.Parse accepts "true" or "false" in any case, with surrounding
                        // whitespace; null or any other text throws and is reported as false.
                        bool.Parse(p);
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    return true;
                });

        /// <summary>
        /// Gets the method of validation on identifier.
        /// </summary>
        public static ValidationMethodUniqueId UniqueIdValidation => new ValidationMethodUniqueId(
            (currentId, other) =>
                {
                    // Rejects null, empty or whitespace-only ids first.
                    if (!EmptyStringValidation(currentId))
                    {
                        return false;
                    }

                    // The other list is expected to include the current id itself, so one
                    // occurrence is fine and two or more mean a duplicate. With other =
                    // ["a","b","a"], id "a" fails and "b" passes; the comparison is ordinal and
                    // case-sensitive.
                    if (other.Count(it => it == currentId) > 1)
                    {
                        return false;
                    }

                    return true;
                });

        /// <summary>
        /// Gets the method of validation url.
        /// </summary>
        public static ValidationMethod UrlValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, URL_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation room-id.
        /// </summary>
        public static ValidationMethod RoomIDValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, ID_ROOM_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation matrix-input-name.
        /// </summary>
        public static ValidationMethod MatrixInputNameValidation => new ValidationMethod(
            p => Regex.IsMatch(
                p,
                MATRIX_INPUT_NAME_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation number.
        /// </summary>
        public static ValidationMethod NumberIDValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, NUMBER_VALIDATION_PATTERN));

        /// <summary>
        /// Gets the method of validation positive number.
        /// </summary>
        public static ValidationMethod PositiveNumberValidation => new ValidationMethod(
            p =>
                {
                    int res;
                    // TryParse fails on overflow, so "2147483648" is invalid, and "0" and "-5"
                    // fail the > 0 test.
                    var success = int.TryParse(p, out res);
                    return success && res > 0;
                });

        /// <summary>
        /// Gets the method of validation zero or positive number.
        /// </summary>
        public static ValidationMethod NotNegativeNumberValidation => new ValidationMethod(
            p =>
                {
                    int res;
                    var success = int.TryParse(p, out res);
                    // Same as PositiveNumberValidation, except that "0" passes.
                    return success && res >= 0;
                });

        /// <summary>
        /// Gets the method of validation Server.
        /// </summary>
        public static ValidationMethod ServerValidation => new ValidationMethod(
            p =>
                {
                    try
                    {
                        // Only absolute URIs parse; a relative string throws UriFormatException
                        // and null throws ArgumentNullException, and both give false.
                        Uri uri = new Uri(p);

                        if (!uri.IsFile)
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    return false;
                });

        /// <summary>
        /// Gets the method of validation path to file.
        /// </summary>
        public static ValidationMethod PathValidation => new ValidationMethod(
            p =>
                {
                    try
                    {
                        Uri uri = new Uri(p);

                        if (uri.IsFile)
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    return false;
                });

        /// <summary>
        /// Gets the method of validation 0 <code>'LESS'</code> number <code>'LESS OR EQUAL'</code> 100.
        /// </summary>
        public static ValidationMethod OneTo100Validation =>
            new ValidationMethod(
                p =>
                    {
                        var output = 0;
                        var success = int.TryParse(p, out output);

                        // Inclusive range from 1 to 100: "100" passes, while "0", "101" and
                        // non-numeric text fail.
                        return success && output > 0 && output <= 100;
                    });

        /// <summary>
        /// Gets the method of validation latinic string.
        /// </summary>
        public static ValidationMethod CharacterNumberValidation =>
            new ValidationMethod(p => Regex.IsMatch(p, CHARACTER_NUMBER_VALIDATION_PATTERN));
    }
}
