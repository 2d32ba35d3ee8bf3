using System.Text.RegularExpressions;

namespace IxvoLio.Abp.Identity;

public static class IdentityValidationHelper
{
    public static bool IsValidEmailAddress(string value) => Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    /// <summary>
    /// Eleven digits, a 1 then 3–9, e.g. 13800138000.
    /// </summary>
    public static bool IsValidChinaPhoneNumber(string value) => Regex.IsMatch(value, @"^1[3-9]\d{9}$");
}
