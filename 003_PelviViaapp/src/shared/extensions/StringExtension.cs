using System.Text.Json;

namespace PelviVia.app.shared.extensions;

/// <summary>
/// Null-safe text helpers for the request models, and the conversion of a request body.
/// </summary>
public static class StringExtension
{
    private static readonly JsonSerializerOptions jsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Null or only white space counts as empty.
    /// </summary>
    public static bool CMIsNullOrEmpty(this string? value) => string.IsNullOrWhiteSpace(value);

    public static string CMTrim(this string? value) => value?.Trim() ?? string.Empty;

    /// <summary>
    /// The trimmed text, or null when nothing is left.
    /// </summary>
    public static string? CMTrimNull(this string? value) => value.CMIsNullOrEmpty() ? null : value!.Trim();

    public static string? CMToLower(this string? value) => value?.ToLower();

    /// <summary>
    /// True when the trimmed text is not empty and holds only digits.
    /// </summary>
    public static bool CMAllIsDigit(this string? value) => !value.CMIsNullOrEmpty() && value.CMTrim().All(char.IsDigit);

    public static string CMToString(this object? value) => value?.ToString() ?? string.Empty;

    /// <summary>
    /// Reads a JSON body into T; property names match without regard to case.
    /// </summary>
    public static T ConvertToObject<T>(this string body) => JsonSerializer.Deserialize<T>(body, jsonOptions)!;
}
