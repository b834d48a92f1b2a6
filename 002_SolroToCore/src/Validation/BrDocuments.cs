/*
 * Validates Brazilian CPF and CNPJ numbers by their two mod-11 check digits after dropping every
 * character that is not a digit.
 */
namespace SolroTo.Core.Validation;

public static class BrDocuments
{
    public static string Digits(string value) => new(value.Where(char.IsDigit).ToArray());

    public static bool IsValidCpfOrCnpj(string value)
    {
        var digits = Digits(value);
        return digits.Length == 11 ? IsValidCpf(digits) : digits.Length == 14 && IsValidCnpj(digits);
    }

    public static bool IsValidCpf(string value)
    {
        var digits = Digits(value);
        // Numbers made of one repeated digit pass the check-digit arithmetic, so they are rejected
        // first. For example, eleven 1s give check digits 1 and 1.
        if (digits.Length != 11 || digits.Distinct().Count() == 1) return false;
        // The weights run from 10 down to 2 over the first nine digits, then from 11 down to 2
        // over the first ten.
        return Check(digits, 9, Enumerable.Range(2, 9).Reverse().ToArray()) == digits[9] - '0'
            && Check(digits, 10, Enumerable.Range(2, 10).Reverse().ToArray()) == digits[10] - '0';
    }

    public static bool IsValidCnpj(string value)
    {
        var digits = Digits(value);
        if (digits.Length != 14 || digits.Distinct().Count() == 1) return false;
        var first = new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
        var second = new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
        return Check(digits, 12, first) == digits[12] - '0' && Check(digits, 13, second) == digits[13] - '0';
    }

    private static int Check(string d, int count, int[] weights)
    {
        var sum = 0;
        for (var i = 0; i < count; i++) sum += (d[i] - '0') * weights[i];
        // A remainder of 0 or 1 gives check digit 0. For example, a sum of 54 leaves remainder 10,
        // which gives 11 − 10 = 1.
        var rest = sum % 11;
        return rest < 2 ? 0 : 11 - rest;
    }
}
